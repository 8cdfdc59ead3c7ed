/*
 * Maps user-interface text to string keys held in static readonly fields. The nesting is arranged
 * so that each key's dotted form repeats the class path below Terms plus the field name; for
 * example, Terms.UI.Game.Curling.Match.Finals holds "UI.Game.Curling.Match.Finals". Terms is the
 * same partial class that also holds the achievement keys. Most classes here are partial and can
 * gain members from other files in this namespace. ButtonText, Confirmation.Subtitle,
 * Confirmation.Title, Game.Archery.Countdown and UI.Subtitle are not partial and are closed. No
 * code here looks a key up, and the fields are set before first read, so no call order applies.
 */
using VALTERO.Localization;

namespace SportGamesCollection.Localization
{
    public static partial class Terms 
    {
        public static partial class UI
        {
            /// <summary>
            /// Button label keys. AddRemove has its own key, separate from Add and Remove, so
            /// changing the text of either of those leaves the combined label untouched.
            /// </summary>
            public static class ButtonText 
            {
                public static readonly string Add = "UI.ButtonText.Add";
                public static readonly string AddRemove = "UI.ButtonText.AddRemove";
                public static readonly string Back = "UI.ButtonText.Back";
                public static readonly string Change = "UI.ButtonText.Change";
                public static readonly string Confirm = "UI.ButtonText.Confirm";
                public static readonly string Continue = "UI.ButtonText.Continue";
                /// <summary>
                /// The numeric suffix is part of the key string, so GameReady01 and GameReady02 are
                /// two separate entries, each needing its own translation.
                /// </summary>
                public static readonly string GameReady01 = "UI.ButtonText.GameReady01";
                public static readonly string GameReady02 = "UI.ButtonText.GameReady02";
                public static readonly string Join = "UI.ButtonText.Join";
                public static readonly string No = "UI.ButtonText.No";
                public static readonly string Quit = "UI.ButtonText.Quit";
                public static readonly string Remove = "UI.ButtonText.Remove";
                public static readonly string Reset = "UI.ButtonText.Reset";
                public static readonly string Yes = "UI.ButtonText.Yes";
            }

            public static partial class Confirmation
            {
                /// <summary>
                /// Subtitle keys for confirmation prompts. ContinueCompetition and LeaveMenu also
                /// appear in Confirmation.Title below, but there the key carries Title instead of
                /// Subtitle, so each pair is two distinct entries.
                /// </summary>
                public static class Subtitle 
                {
                    public static readonly string Competition = "UI.Confirmation.Subtitle.Competition";
                    public static readonly string ContinueCompetition = "UI.Confirmation.Subtitle.ContinueCompetition";
                    public static readonly string LeaveMenu = "UI.Confirmation.Subtitle.LeaveMenu";
                    public static readonly string Multiplayer = "UI.Confirmation.Subtitle.Multiplayer";
                    public static readonly string UnsavedProgress = "UI.Confirmation.Subtitle.UnsavedProgress";
                }
                /// <summary>
                /// MainMenu and Restart have a title key but no subtitle key in
                /// Confirmation.Subtitle. Competition, Multiplayer and UnsavedProgress have only a
                /// subtitle.
                /// </summary>
                public static class Title 
                {
                    public static readonly string ContinueCompetition = "UI.Confirmation.Title.ContinueCompetition";
                    public static readonly string LeaveMenu = "UI.Confirmation.Title.LeaveMenu";
                    public static readonly string MainMenu = "UI.Confirmation.Title.MainMenu";
                    public static readonly string Restart = "UI.Confirmation.Title.Restart";
                }
            }

            public static partial class Game 
            {
                /// <summary>
                /// Keys used during play that are not tied to one sport's class. Several names come
                /// in pairs: Speed and SpeedSaved, Strength and StrengthSaved, Attempt and
                /// AttemptCount, Set and SetCount. Each member of a pair is a distinct key.
                /// </summary>
                public static readonly string Accelerate = "UI.Game.Accelerate";
                public static readonly string Attempt = "UI.Game.Attempt";
                public static readonly string AttemptCount = "UI.Game.AttemptCount";
                public static readonly string Brake = "UI.Game.Brake";
                public static readonly string Carve = "UI.Game.Carve";
                public static readonly string CurlingStone = "UI.Game.CurlingStone";
                public static readonly string Disqualified = "UI.Game.Disqualified";
                public static readonly string EndResult = "UI.Game.EndResult";
                public static readonly string Finished = "UI.Game.Finished";
                public static readonly string Height = "UI.Game.Height";
                public static readonly string Hold = "UI.Game.Hold";
                public static readonly string Judges = "UI.Game.Judges";
                public static readonly string Lean = "UI.Game.Lean";
                public static readonly string Release = "UI.Game.Release";
                public static readonly string Run = "UI.Game.Run";
                public static readonly string Set = "UI.Game.Set";
                public static readonly string SetCount = "UI.Game.SetCount";
                public static readonly string Speed = "UI.Game.Speed";
                public static readonly string SpeedSaved = "UI.Game.SpeedSaved";
                public static readonly string Steer = "UI.Game.Steer";
                public static readonly string Strength = "UI.Game.Strength";
                public static readonly string StrengthSaved = "UI.Game.StrengthSaved";
                public static readonly string Weight = "UI.Game.Weight";
                public static readonly string Wind = "UI.Game.Wind";
                public static readonly string YourTurn = "UI.Game.YourTurn";

                public static partial class Archery
                {
                    /// <summary>
                    /// A closed class nested inside the partial Archery class. Its keys sit one
                    /// level deeper than the other per-sport keys, for example
                    /// "UI.Game.Archery.Countdown.Seconds", which has four segments after UI.
                    /// </summary>
                    public static class Countdown 
                    {
                        public static readonly string HundrethSeconds = "UI.Game.Archery.Countdown.HundrethSeconds";
                        public static readonly string Seconds = "UI.Game.Archery.Countdown.Seconds";
                    }
                }

                public static partial class Bobsled
                {
                    /// <summary>
                    /// Bobsled currently holds this single key. Because the class is partial, other
                    /// files can add more bobsled keys under "UI.Game.Bobsled." without editing
                    /// this one.
                    /// </summary>
                    public static readonly string JumpText = "UI.Game.Bobsled.JumpText";
                }

                public static partial class Curling
                {
                    /// <summary>
                    /// Direction and Spin sit directly under Curling. The stage names sit one level
                    /// lower, in Match.
                    /// </summary>
                    public static readonly string Direction = "UI.Game.Curling.Direction";
                    public static readonly string Spin = "UI.Game.Curling.Spin";

                    public static partial class Match
                    {
                        /// <summary>
                        /// The fields are declared in alphabetical order, and nothing here gives
                        /// that order any meaning. A match sequence has to be built by the caller
                        /// and cannot be taken from the declaration order.
                        /// </summary>
                        public static readonly string Finals = "UI.Game.Curling.Match.Finals";
                        public static readonly string FirstMatch = "UI.Game.Curling.Match.FirstMatch";
                        public static readonly string SecondMatch = "UI.Game.Curling.Match.SecondMatch";
                        public static readonly string SemiFinals = "UI.Game.Curling.Match.SemiFinals";
                        public static readonly string ThirdMatch = "UI.Game.Curling.Match.ThirdMatch";
                        public static readonly string ThirdPlace = "UI.Game.Curling.Match.ThirdPlace";
                    }
                }


                public static partial class Running
                {
                    /// <summary>
                    /// Start-sequence keys for running events, declared alphabetically, not in the
                    /// order they are shown.
                    /// </summary>
                    public static readonly string FalseStart = "UI.Game.Running.FalseStart";
                    public static readonly string Go = "UI.Game.Running.Go";
                    public static readonly string OnYourMarks = "UI.Game.Running.OnYourMarks";
                    public static readonly string Ready = "UI.Game.Running.Ready";
                }

                public static partial class SkiJump
                {
                    /// <summary>
                    /// Land and Landing are separate fields, so "UI.Game.SkiJump.Land" and
                    /// "UI.Game.SkiJump.Landing" are two entries that can hold different text.
                    /// </summary>
                    public static readonly string Distance = "UI.Game.SkiJump.Distance";
                    public static readonly string Flight = "UI.Game.SkiJump.Flight";
                    public static readonly string Jump = "UI.Game.SkiJump.Jump";
                    public static readonly string Land = "UI.Game.SkiJump.Land";
                    public static readonly string Landing = "UI.Game.SkiJump.Landing";
                }

                public static partial class Title
                {
                    /// <summary>
                    /// This Title is nested under Game, so its keys start with "UI.Game.Title.". It
                    /// is a different class from UI.Title further down, whose keys start with
                    /// "UI.Title.".
                    /// </summary>
                    public static readonly string SelectHeight = "UI.Game.Title.SelectHeight";
                    public static readonly string SelectWeight = "UI.Game.Title.SelectWeight";
                }
            }

            public static partial class SplashScreen 
            {
                /// <summary>
                /// StartGame sits directly on SplashScreen, beside the nested Saving class.
                /// </summary>
                public static readonly string StartGame = "UI.SplashScreen.StartGame";

                public static partial class Saving
                {
                    /// <summary>
                    /// There is one saving-notice key per target platform, and the platform name
                    /// forms the final key segment. Nothing here chooses among TextPC, TextPS4 and
                    /// TextSwitch; that choice rests with whatever reads these keys.
                    /// </summary>
                    public static readonly string TextPC = "UI.SplashScreen.Saving.TextPC";
                    public static readonly string TextPS4 = "UI.SplashScreen.Saving.TextPS4";
                    public static readonly string TextSwitch = "UI.SplashScreen.Saving.TextSwitch";
                }
            }
            /// <summary>
            /// A closed class directly under UI. Its Competition and Multiplayer keys differ from
            /// the same names in Confirmation.Subtitle, because the key paths differ, for example
            /// "UI.Subtitle.Competition" versus "UI.Confirmation.Subtitle.Competition".
            /// </summary>
            public static class Subtitle 
            {
                public static readonly string Competition = "UI.Subtitle.Competition";
                public static readonly string Cup = "UI.Subtitle.Cup";
                public static readonly string Multiplayer = "UI.Subtitle.Multiplayer";
                public static readonly string Options = "UI.Subtitle.Options";
                public static readonly string SingleCompetition = "UI.Subtitle.SingleCompetition";
            }

            public static partial class Title 
            {
                /// <summary>
                /// An identifier cannot begin with a digit, so these fields take a leading
                /// underscore that the key leaves out. For example, _100Metres holds
                /// "UI.Title.100Metres" and _4x100MetresRelay holds "UI.Title.4x100MetresRelay".
                /// </summary>
                public static readonly string _100Metres = "UI.Title.100Metres";
                public static readonly string _400MetresHurdles = "UI.Title.400MetresHurdles";
                public static readonly string _4x100MetresRelay = "UI.Title.4x100MetresRelay";
                public static readonly string _800Metres = "UI.Title.800Metres";
                public static readonly string Archery = "UI.Title.Archery";
                public static readonly string Bobsled = "UI.Title.Bobsled";
                /// <summary>
                /// The cup titles BronzeCup, GoldCup, IronCup, SilverCup and WoodCup are spread
                /// through the alphabetical list. No rank among them is encoded in these fields.
                /// </summary>
                public static readonly string BronzeCup = "UI.Title.BronzeCup";
                public static readonly string CharacterTeamSelection = "UI.Title.CharacterTeamSelection";
                public static readonly string Competition = "UI.Title.Competition";
                public static readonly string CompetitionSelection = "UI.Title.CompetitionSelection";
                public static readonly string Continue = "UI.Title.Continue";
                public static readonly string Curling = "UI.Title.Curling";
                public static readonly string DifficultySelection = "UI.Title.DifficultySelection";
                public static readonly string DisciplineSelection = "UI.Title.DisciplineSelection";
                public static readonly string DownhillSkiing = "UI.Title.DownhillSkiing";
                public static readonly string Effects = "UI.Title.Effects";
                public static readonly string Evaluation = "UI.Title.Evaluation";
                public static readonly string GoldCup = "UI.Title.GoldCup";
                public static readonly string HammerThrow = "UI.Title.HammerThrow";
                public static readonly string HighJump = "UI.Title.HighJump";
                public static readonly string IronCup = "UI.Title.IronCup";
                public static readonly string JavelinThrow = "UI.Title.JavelinThrow";
                public static readonly string LongJump = "UI.Title.LongJump";
                public static readonly string Luge = "UI.Title.Luge";
                public static readonly string MainMenu = "UI.Title.MainMenu";
                public static readonly string Multiplayer = "UI.Title.Multiplayer";
                public static readonly string Music = "UI.Title.Music";
                public static readonly string Options = "UI.Title.Options";
                public static readonly string PoleVault = "UI.Title.PoleVault";
                public static readonly string Restart = "UI.Title.Restart";
                public static readonly string ShotPut = "UI.Title.ShotPut";
                public static readonly string SilverCup = "UI.Title.SilverCup";
                public static readonly string SingleCompetition = "UI.Title.SingleCompetition";
                public static readonly string SkiJump = "UI.Title.SkiJump";
                public static readonly string Slalom = "UI.Title.Slalom";
                public static readonly string Weightlifting = "UI.Title.Weightlifting";
                /// <summary>
                /// UI.Title is partial, so further menu and discipline titles can be added in
                /// another file under the same "UI.Title." prefix without changing this list.
                /// </summary>
                public static readonly string WoodCup = "UI.Title.WoodCup";
            }
        }
    }
}
