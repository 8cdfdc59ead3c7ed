/*
 * Exercises general utilities through xunit facts: distance and speed values formatted in named
 * units, 2D and 3D grids that bucket objects by cell, a fixed-size ring buffer, a word-based text
 * filter, a value that rises at once but falls slowly, and an event gatherer that queues
 * dispatched events. Each fact builds its own instances. Only the event fact touches static state;
 * it resets the engine host first and detaches its handlers in a finally block, so later facts see
 * no extra listeners.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using VALTERO.Tools;
using VALTERO.Tools.Base;
using Xunit;

namespace Tests.Libraries
{
    // 019 tools other than serialization.
    public class ToolsTests
    {
        /// <summary>
        /// Invariant culture keeps the decimal separator a dot, so expected strings such as "12.35"
        /// hold on any machine locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        [Fact]
        public void DistanceValueFormatsInEachUnitAndScalesToTheMagnitude()
        {
            // A null format gives meters with two decimals; "km" divides by 1000, so 1500 m reads
            // 1.50.
            Assert.Equal("12.35", DistanceValue.FromMeters(12.345f).ToString(null, Inv));
            Assert.Equal("1.50", DistanceValue.FromMeters(1500f).ToString("km", Inv));
            Assert.Equal("1.00", DistanceValue.FromMiles(1f).ToString("mile", Inv));
            // The scaled formats pick the unit from the magnitude and print one decimal: 1.5 km
            // stays in km, 2.5 m in m, 0.25 m becomes 25.0 cm and 0.004 m becomes 4.0 mm.
            Assert.Equal("1.5 km", DistanceValue.FromKilometers(1.5f).ToString("metricScaled", Inv));
            Assert.Equal("2.5 m", DistanceValue.FromMeters(2.5f).ToString("metricScaled", Inv));
            Assert.Equal("25.0 cm", DistanceValue.FromMeters(0.25f).ToString("metricScaled", Inv));
            Assert.Equal("4.0 mm", DistanceValue.FromMeters(0.004f).ToString("metricScaled", Inv));
            // The imperial scale works the same way: 1000 m is about 0.62 mile, printed as 0.6
            // mile, and 100 m is 100 / 0.9144 ≈ 109.4 yd.
            Assert.Equal("0.6 mile", DistanceValue.FromMeters(1000f).ToString("imperialScaled", Inv));
            Assert.Equal("109.4 yd", DistanceValue.FromMeters(100f).ToString("imperialScaled", Inv));
            // A format name outside the known set throws rather than falling back to a default
            // unit.
            Assert.Throws<FormatException>(() => DistanceValue.FromMeters(1f).ToString("ft", Inv));
        }

        [Fact]
        public void SpeedValueFormatsInEachUnit()
        {
            SpeedValue speed = SpeedValue.FromKilometersPerHour(36f);
            // 36 km/h is 36 / 3.6 = 10 m/s, and 36 / 1.609344 ≈ 22.37 mph; a trailing 0 in the
            // format drops the decimals.
            Assert.Equal("10.00", speed.ToString("MPS", Inv));
            Assert.Equal("36.00", speed.ToString("KPH", Inv));
            Assert.Equal("22.37", speed.ToString("MPH", Inv));
            Assert.Equal("36", speed.ToString("KPH0", Inv));
            Assert.Equal("22", SpeedValue.FromMilesPerHour(22.369363f).ToString("MPH0", Inv));
            Assert.Throws<FormatException>(() => speed.ToString("knots", Inv));
        }

        [Fact]
        public void LookupGrid2DFindsObjectsInNearbyCellsOnlyAndForgetsRemovedOnes()
        {
            // With a cell size of 1, "a" falls in cell (0,0), "b" in (2,0) and "c" far off at
            // (10,10).
            var grid = new LookupGrid2D<string>(1f);
            grid.AddObject(new Vector2(0.5f, 0.5f), "a");
            grid.AddObject(new Vector2(2.5f, 0.5f), "b");
            grid.AddObject(new Vector2(10f, 10f), "c");
            var found = new List<string>();
            grid.FindNearCandidates(new Vector2(0.4f, 0.4f), 0.5f, found);
            Assert.Equal(new[] { "a" }, found);
            found.Clear();
            // "a" lies 1.5 from (2, 0.5), beyond the radius of 1, yet it comes back: results are
            // candidates taken from nearby cells, not a distance-checked set.
            grid.FindNearCandidates(new Vector2(2f, 0.5f), 1f, found);
            Assert.Equal(new[] { "a", "b" }, found.OrderBy(x => x));
            grid.RemoveObject("a");
            found.Clear();
            grid.FindNearCandidates(new Vector2(2f, 0.5f), 1f, found);
            Assert.Equal(new[] { "b" }, found);
            // After Clear the grid stays usable; re-adding "a" gives the same candidate as before.
            grid.Clear();
            grid.AddObject(new Vector2(0.5f, 0.5f), "a");
            found.Clear();
            grid.FindNearCandidates(new Vector2(2f, 0.5f), 1f, found);
            Assert.Equal(new[] { "a" }, found);
            // Below the x axis, too, a far object stays out of reach.
            grid.AddObject(new Vector2(10f, -2.5f), "d");
            found.Clear();
            // "d" shares the query's row of cells, 9.5 to the right, so only its x extent keeps it
            // out.
            grid.FindNearCandidates(new Vector2(0.5f, -2.5f), 0.5f, found);
            Assert.Empty(found);
        }

        [Fact]
        public void LookupGrid3DFindsObjectsInNearbyCellsOnlyAndForgetsRemovedOnes()
        {
            // With 0.5 cells, object 2 lies about 0.245 from the query point, beyond the 0.2
            // radius, but is still returned as a candidate; object 3, 4 away along x, is not.
            var grid = new LookupGrid3D<int>(0.5f);
            grid.AddObject(new Vector3(1f, 1f, 1f), 1);
            grid.AddObject(new Vector3(1.1f, 1.2f, 0.9f), 2);
            grid.AddObject(new Vector3(5f, 1f, 1f), 3);
            var found = new HashSet<int>();
            grid.FindNearCandidates(new Vector3(1f, 1f, 1f), 0.2f, found);
            Assert.Equal(new[] { 1, 2 }, found.OrderBy(x => x));
            grid.RemoveObject(2);
            found.Clear();
            grid.FindNearCandidates(new Vector3(1f, 1f, 1f), 0.2f, found);
            Assert.Equal(new[] { 1 }, found);
        }

        [Fact]
        public void FixedCircularBufferKeepsTheNewestItemsOldestFirstOnceItWraps()
        {
            // With capacity 3, five adds overwrite the two oldest items. Enumeration and the
            // indexer both start at the oldest kept item, so buffer[0] is 3 whatever slot it
            // occupies.
            var buffer = new FixedCircularBuffer<int>(3);
            buffer.Add(1);
            buffer.Add(2);
            Assert.Equal(new[] { 1, 2 }, buffer);
            buffer.Add(3);
            buffer.Add(4);
            buffer.Add(5);
            Assert.Equal(3, buffer.Count);
            Assert.Equal(new[] { 3, 4, 5 }, buffer);
            Assert.Equal(3, buffer[0]);
            Assert.Equal(5, buffer[2]);
            // Clear empties the buffer, so the next add is read back alone.
            buffer.Clear();
            buffer.Add(6);
            Assert.Equal(new[] { 6 }, buffer);
        }

        [Fact]
        public void TextSearchQueryNeedsEveryWordAndRejectsMinusWords()
        {
            // Plain words and +words must all appear, while any -word rejects the text. Without
            // the second argument case is ignored, so "FOO" and "Bar" match.
            var query = new TextSearchQuery("+foo bar -baz -q.x");
            Assert.True(query.IsSearched("a FOO and a Bar"));
            Assert.False(query.IsSearched("foo only"));
            Assert.False(query.IsSearched("foo bar baz"));
            Assert.False(query.IsSearched("foo bar q.x"));
            // The dot is taken literally, not as a pattern.
            Assert.True(query.IsSearched("foo bar qax"));
            // Passing true makes case count, so "Foo" no longer finds "foo".
            Assert.False(new TextSearchQuery("Foo", true).IsSearched("foo"));
            // A query made only of minus words accepts any text that lacks them.
            Assert.True(new TextSearchQuery("-baz").IsSearched("anything"));
        }

        [Fact]
        public void SmoothedValueRisesAtOnceAndFallsAfterTheGracePeriod()
        {
            // A rise applies at once. A fall waits the 2 s grace period: three 0.5 s steps (1.5 s)
            // keep 10, and the fourth brings the elapsed time to 2 s and lowers the value by 1 ×
            // 0.5 to 9.5. The later steps stop at the target of 4.
            var value = new SmoothedValue { GracePeriodSeconds = 2f, FallDownVelocity = 1f };
            value.TargetValue = 10f;
            Assert.Equal(10f, value.CurrentValue);
            value.TargetValue = 4f;
            for (int i = 0; i < 3; i++)
                value.Integrate(0.5f);
            Assert.Equal(10f, value.CurrentValue);
            value.Integrate(0.5f);
            Assert.Equal(9.5f, value.CurrentValue);
            for (int i = 0; i < 20; i++)
                value.Integrate(0.5f);
            Assert.Equal(4f, value.CurrentValue);
        }

        [Fact]
        public void EventGathererQueuesDispatchedEventsEvenWhenAnotherHandlerThrows()
        {
            EngineHost.Reset();
            var logged = new List<string>();
            // Only exception-type log entries are kept: each dispatch logs the throwing handler's
            // failure, which gives the count of two asserted below.
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) logged.Add(message); };
            EventDispatcher.EventDelegate thrower = e => { throw new InvalidOperationException("handler failed"); };
            Application.logMessageReceived += onLog;
            EventDispatcher.Event += thrower;
            var gatherer = new EventGatherer();
            try
            {
                EventDispatcher.DispatchEvent("first");
                EventDispatcher.DispatchEvent(2);
                Assert.Equal("first", gatherer.DequeueEvent());
                Assert.Equal(2, gatherer.DequeueEvent());
                // An empty queue yields null instead of throwing.
                Assert.Null(gatherer.DequeueEvent());
                Assert.Equal(2, logged.Count);
            }
            finally
            {
                EventDispatcher.Event -= thrower;
                Application.logMessageReceived -= onLog;
                gatherer.Dispose();
            }
        }
    }
}
