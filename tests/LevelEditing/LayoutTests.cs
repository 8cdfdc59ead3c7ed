/*
 * Checks the layout language and the layout items it builds. Parse turns a string into items, and
 * Compute spreads a given length over them. The parser is given a seeded random source and a
 * lookup that turns part names into lengths and part indices. Describe prints the result as
 * "item:length" pairs.
 */
using System;
using System.Linq;
using VALTERO.NodeBasedLevelEditing.Layout1D;
using VALTERO.NodeBasedLevelEditing.LayoutLanguage;
using VALTERO.Tools;
using Xunit;

namespace Tests.LevelEditing
{
    public class LayoutTests
    {
        // Part "a" is 1 long and stands for part 0, "b" is 2 long and stands for part 1.
        private static Parser NewParser(int seed = 1)
        {
            // The seed makes random repeats the same on every run.
            return new Parser(new LayoutFactory(new PseudoRandomNumberGenerator(seed)),
                name => new Parser.Part { Length = name == "a" ? 1 : 2, Obj = name == "a" ? 0 : 1 });
        }

        /// <summary>
        /// Lengths are rounded to three decimals so stretched values such as 10/3 compare as text.
        /// </summary>
        private static string Describe(OutputItem[] items)
        {
            return string.Join(" ", items.Select(i => i.Item + ":" + Math.Round(i.Length, 3)));
        }

        [Fact]
        public void ALayoutStringBecomesTheLayoutItems()
        {
            var layout = NewParser().Parse("(a, b*, a)");

            Assert.IsType<Group>(layout);
            Assert.IsType<RepeatFitting>(((Group)layout).Items[1]);
            // Of the 10 units, the two "a" parts take 1 each, and the remaining 8 fit four "b"
            // parts of 2.
            Assert.Equal("0:1 1:2 1:2 1:2 1:2 0:1", Describe(layout.Compute(10)));
        }

        [Fact]
        public void ParserRules()
        {
            // Several top-level items get a relative group; a length before a name replaces the
            // part's own; '%' repeats at random.
            var layout = NewParser().Parse("3 a, b 1'%");
            Assert.IsType<Group>(layout);
            Assert.IsType<RepeatRandom>(((Group)layout).Items[1]);
            // "3 a" gives part 0 a length of 3 instead of its own 1.
            Assert.Equal("0:3", Describe(((Group)layout).Items[0].Compute(3)));
            // A string of only whitespace gives no layout at all.
            Assert.Null(NewParser().Parse(" "));
            Assert.Throws<InvalidOperationException>(() => NewParser().Parse("a)"));
            // A "*" with no item before it is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => NewParser().Parse("*"));
        }

        [Fact]
        public void GroupsShareSpaceAndShrinkAbsolutesThatOverflow()
        {
            // x is absolute and y and z are relative, with weights 1 and 3.
            var group = new Group(LengthValue.R(1),
                new Item(LengthValue.A(3), "x"), new Item(LengthValue.R(1), "y"), new Item(LengthValue.R(3), "z"));
            // At 10, x keeps 3, and the other 7 is split 1:3 into 1.75 and 5.25.
            Assert.Equal("x:3 y:1.75 z:5.25", Describe(group.Compute(10)));
            // At 2, x is shrunk to 2 and nothing is left for y and z, so only x is output.
            Assert.Equal("x:2", Describe(group.Compute(2)));
        }

        [Fact]
        public void RepeatFittingRoundsToTheNearestCount()
        {
            var repeat = new RepeatFitting(LengthValue.R(1), new Item(LengthValue.A(3), "x"));
            // 10 / 3 is about 3.33, which rounds to 3 copies, each stretched to 3.333.
            Assert.Equal("x:3.333 x:3.333 x:3.333", Describe(repeat.Compute(10)));
            // At length 1, one copy still comes out, shrunk to 1.
            Assert.Equal("x:1", Describe(repeat.Compute(1)));
        }

        [Fact]
        public void RepeatRandomPicksGroupMembersAndScalesThemToFit()
        {
            // Seed 7 fixes which members are drawn.
            var repeat = new RepeatRandom(new PseudoRandomNumberGenerator(7), LengthValue.R(1),
                new Group(LengthValue.R(1), new Item(LengthValue.A(1), "s"), new Item(LengthValue.A(3), "l")));
            var items = repeat.Compute(10);

            // The drawn items add up to the full 10, to three decimals.
            Assert.Equal(10, items.Sum(i => i.Length), 3);
            Assert.Contains(items, i => (string)i.Item == "s");
            Assert.Contains(items, i => (string)i.Item == "l");
            // Every short item keeps a third of a long one's length.
            var s = items.First(i => (string)i.Item == "s").Length;
            Assert.All(items, i => Assert.Equal((string)i.Item == "s" ? s : 3 * s, i.Length, 3));
        }
    }
}
