/*
 * Plays four throwing and jumping disciplines through ThrowsScene. Each discipline has a factory
 * that builds its scene and gives the Human a per-frame Hold rule, which reads the live gauges on
 * the screen controller. The factories take per-attempt settings that Pick indexes by the human's
 * current attempt, so one value repeats for every attempt and a list varies them. The standings
 * tests add three computers of strength 0, 0.5 and 1. They check the human's distances, one
 * computer's first distance, and that the shown standings match a ranking by best attempt. The
 * foul tests run the human alone with a different setting on each attempt.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI;
using SportGamesCollection.UI.GameUI.JavelinThrow;
using SportGamesCollection.UI.GameUI.LongJump;
using SportGamesCollection.UI.GameUI.ShotPut;
using TMPro;
using UnityEngine;
using Xunit;
using Action = SportGamesCollection.RewiredConsts.Action;

namespace Tests.Disciplines.Throws
{
    /// <summary>
    /// Shot put, hammer throw, javelin and long jump played by a human (Rewired player 0, who
    /// watches the gauges on screen) against computer players, to the session's standings.
    /// </summary>
    public class ThrowsTests
    {
        /// <summary>
        /// Strengths of COM1 to COM3, who sit at player indexes 1 to 3 behind the human at 0; the
        /// standings tests read Attempts(1), (2) or (3) by these indexes.
        /// </summary>
        private static readonly float[] Computers = { 0f, 0.5f, 1f };

        // The angle the gauge text shows, or none before it first shows one.
        private static bool BelowAngle(TextMeshProUGUI text, float angle)
        {
            float shown;
            // The degree sign is trimmed and the rest parsed with the invariant culture; text that
            // does not parse gives false, so a caller's !BelowAngle lets the press through before
            // the gauge shows a number.
            return float.TryParse(text.text.TrimEnd('°'), NumberStyles.Float, CultureInfo.InvariantCulture, out shown) && shown < angle;
        }

        private static float Pick(float[] perAttempt, int attempt)
        {
            // Clamps to the last entry: with {0.3, 0.9, 0.7}, attempt 1 picks 0.9 and attempt 4
            // picks 0.7, while a one-entry array serves every attempt.
            return perAttempt[System.Math.Min(attempt, perAttempt.Length - 1)];
        }

        // The human mashes the run-up, takes the angle at half the gauge and releases when the
        // timing gauge reaches releaseAt (per attempt).
        private static ThrowsScene<GameLogicModeShotPut, ShotPutUIController> ShotPut(float[] releaseAt, params float[] computers)
        {
            ThrowsScene<GameLogicModeShotPut, ShotPutUIController> scene = null;
            // The screen's ball gets a Ball on a child built and wired by ThrowsScene.Build, and
            // the athlete prefab carries its own Ball rooted at itself.
            scene = new ThrowsScene<GameLogicModeShotPut, ShotPutUIController>(ScriptableObject.CreateInstance<ShotPutDescription>(),
                screen => ThrowsScene<GameLogicModeShotPut, ShotPutUIController>.Build<Ball>("Ball", screen.ThrowingUI.Ball.transform, null),
                athlete => athlete.AddComponent<Ball>().BallRoot = athlete, computers);
            // Both run-up actions go down together on Human's mash frames.
            scene.Player.Mash = new[] { Action.ThrowStart, Action.AccelerateThrow };
            scene.Player.Hold = () => {
                var hold = new List<int>();
                // Screen stays null until the discipline scene is loaded, so nothing is held
                // before then; the angle action is held from the moment the arrow reaches half its
                // range.
                if (scene.Screen != null && scene.Screen.ThrowingUI.AngleUI.AngleArrow.value >= 0.5f)
                    hold.Add(Action.ThrowAngleShotPut);
                // With releaseAt 0.3 the button goes down once the slider reads 0.3 on that
                // attempt; the foul test expects 0.3 and 0.9 to score 0 and 0.7 to score.
                if (scene.Screen != null && scene.Screen.ThrowingUI.TimingPuzzleUI.TimingSlider.value >= Pick(releaseAt, scene.Attempt))
                    hold.Add(Action.QuicktimeThrowShotPut);
                return hold;
            };
            return scene;
        }

        // The human turns the hammer with the two buttons in turn and releases it releaseAfter
        // frames (per attempt) into the release window, while the hammer glows.
        private static ThrowsScene<GameLogicModeHammerThrow, HammerThrowUIController> HammerThrow(float[] releaseAfter, params float[] computers)
        {
            ThrowsScene<GameLogicModeHammerThrow, HammerThrowUIController> scene = null;
            scene = new ThrowsScene<GameLogicModeHammerThrow, HammerThrowUIController>(ScriptableObject.CreateInstance<HammerThrowDescription>(),
                screen => ThrowsScene<GameLogicModeHammerThrow, HammerThrowUIController>.Build<Hammer>("Hammer", screen.ThrowingUI.Hammer.transform, null),
                athlete => {
                    var hammer = athlete.AddComponent<Hammer>();
                    hammer.HammerRoot = athlete;
                    hammer.ParticleEffect = new GameObject("Glow");
                    hammer.ParticleEffect.transform.SetParent(athlete.transform, false);
                    hammer.ParticleEffect.SetActive(false);
                }, computers);
            // Counts consecutive Hold calls, one per Human frame, in which the hammer's glow
            // object is active; any frame without it resets the count to 0.
            int glowing = 0;
            scene.Player.Alternate = new[] { Action.AccelerateLeft, Action.AccelerateRight };
            scene.Player.Hold = () => {
                var hold = new List<int>();
                if (scene.Screen == null)
                    return hold;
                var ui = scene.Screen.ThrowingUI;
                // Athletes[0] is the human's athlete; until it exists the glow count stays 0.
                var hammer = ui.Athletes[0] == null ? null : ui.Athletes[0].GetComponent<Hammer>();
                glowing = hammer != null && hammer.ParticleEffect.activeSelf ? glowing + 1 : 0;
                // Tapped to start while the speed gauge is empty, held to release.
                if (ui.InrunUI.CanvasRoot.activeSelf && ui.InrunUI.SpeedSlider.value == 0f && Time.frameCount / 4 % 2 == 0 || glowing >= Pick(releaseAfter, scene.Attempt))
                    hold.Add(Action.ThrowStart);
                return hold;
            };
            return scene;
        }

        // The human mashes the run-up, picks the throw point once the perfectness shown reaches
        // chooseAt (per attempt) and the angle at 45 degrees.
        private static ThrowsScene<GameLogicModeJavelinThrow, JavelinThrowUIController> Javelin(float[] chooseAt, params float[] computers)
        {
            ThrowsScene<GameLogicModeJavelinThrow, JavelinThrowUIController> scene = null;
            scene = new ThrowsScene<GameLogicModeJavelinThrow, JavelinThrowUIController>(ScriptableObject.CreateInstance<JavelinThrowDescription>(),
                screen => {
                    var ui = screen.ThrowingUI;
                    // The anchors lie along z at 20, 25 and 30: run-up end, start of the
                    // throw-point choice, then the throw.
                    ui.RunUpEndAnchor.transform.position = new Vector3(0f, 0f, 20f);
                    ui.ThrowPointChoiceStartAnchor.transform.position = new Vector3(0f, 0f, 25f);
                    ui.ThrowAnchor.transform.position = new Vector3(0f, 0f, 30f);
                    // Perfectness rises from 0 at the start to 1 at 0.7 and falls back to 0 by
                    // 0.9, staying there to 1.
                    ui.ThrowPointCoicePerfectnessDistribution = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 1f), new Keyframe(0.9f, 0f), new Keyframe(1f, 0f));
                }, null, computers);
            scene.Player.Mash = new[] { Action.Accelerate };
            scene.Player.Hold = () => {
                var hold = new List<int>();
                if (scene.Screen == null)
                    return hold;
                var ui = scene.Screen.ThrowingUI.AngleChoiceUI;
                // ThrowPoint is read from the Animator that ThrowsScene put on the canvas
                // GameObject. QuickActionA is held only once it reaches chooseAt and while the
                // angle text is not below 45 degrees or not yet a number.
                if (ui.CanvasRoot.GetComponent<Animator>().GetFloat("ThrowPoint") >= Pick(chooseAt, scene.Attempt) && !BelowAngle(ui.AngleText, 45f))
                    hold.Add(Action.QuickActionA);
                return hold;
            };
            return scene;
        }

        // The human mashes the run-up, takes off when the marker reaches takeOffAt (per attempt)
        // and jumps at 21.5 degrees on the gauge.
        private static ThrowsScene<GameLogicModeLongJump, LongJumpUIController> LongJump(float[] takeOffAt, params float[] computers)
        {
            ThrowsScene<GameLogicModeLongJump, LongJumpUIController> scene = null;
            scene = new ThrowsScene<GameLogicModeLongJump, LongJumpUIController>(ScriptableObject.CreateInstance<LongJumpDescription>(),
                screen => {
                    var ui = screen.ThrowingUI;
                    // The take-off choice starts at z 20 and the throw anchor sits at 35.
                    ui.ThrowPointChoiceStartAnchor.transform.position = new Vector3(0f, 0f, 20f);
                    ui.ThrowAnchor.transform.position = new Vector3(0f, 0f, 35f);
                    // takeOffAt is compared with the marker's local x, whose maximum is set to 1
                    // here.
                    ui.JumpPointChoiceUI.MarkerMaxPosition = 1f;
                }, null, computers);
            scene.Player.Mash = new[] { Action.Accelerate };
            scene.Player.Hold = () => {
                var hold = new List<int>();
                if (scene.Screen == null)
                    return hold;
                var ui = scene.Screen.ThrowingUI;
                if (ui.JumpPointChoiceUI.MarkerRoot.localPosition.x >= Pick(takeOffAt, scene.Attempt) && !BelowAngle(ui.AngleChoiceUI.AngleText, 21.5f))
                    hold.Add(Action.QuickActionA);
                return hold;
            };
            return scene;
        }

        [Fact]
        public void ShotPutPlaysToTheStandings()
        {
            var scene = ShotPut(new[] { 0.7f }, Computers);
            scene.PlayToStandings();
            // Every human distance must exceed 2924, the top of the range allowed for the first
            // attempt of the strongest computer at index 3.
            Assert.All(scene.Attempts(0), distance => Assert.True(distance > 2924));
            Assert.InRange(scene.Attempts(3)[0], 2799 - 125, 2924);
            // StandingsByBestAttempt rebuilds the rows from States, which PlayToStandings captured
            // once the logic was initialized.
            Assert.Equal(scene.StandingsByBestAttempt(), scene.StandingsRows());
        }

        [Fact]
        public void HammerThrowPlaysToTheStandings()
        {
            var scene = HammerThrow(new[] { 150f }, Computers);
            // The hammer flies about three seconds after the slow-motion release window ends.
            float windowEnd = 0f;
            var pauses = new List<float>();
            var hold = scene.Player.Hold;
            // Wraps the factory's rule. While Time.timeScale is below 1 the window end is
            // refreshed, and the first normal-speed frame with the run-up camera active records
            // the gap: a window ending at 12.0 s and a camera back at 15.1 s gives 3.1.
            scene.Player.Hold = () => {
                var camera = scene.Screen == null ? null : scene.Screen.ThrowingUI.CharacterRunupCamera;
                if (Time.timeScale < 1f)
                    windowEnd = Time.time;
                else if (camera != null && camera.gameObject.activeSelf && windowEnd > 0f)
                {
                    pauses.Add(Time.time - windowEnd);
                    windowEnd = 0f;
                }
                return hold();
            };
            scene.PlayToStandings();
            Assert.NotEmpty(pauses);
            Assert.All(pauses, pause => Assert.True(pause >= 2.9f, "paused " + pause + " s"));
            Assert.All(scene.Attempts(0), distance => Assert.True(distance > 8524));
            // Index 1 is the strength-0 computer, allowed 360 above 5072.
            Assert.InRange(scene.Attempts(1)[0], 5072, 5072 + 360);
            Assert.Equal(scene.StandingsByBestAttempt(), scene.StandingsRows());
        }

        [Fact]
        public void JavelinPlaysToTheStandings()
        {
            var scene = Javelin(new[] { 0.9f }, Computers);
            scene.PlayToStandings();
            Assert.All(scene.Attempts(0), distance => Assert.True(distance > 0));
            // Index 2 is the strength-0.5 computer, allowed 525 either side of 7409.
            Assert.InRange(scene.Attempts(2)[0], 7409 - 525, 7409 + 525);
            Assert.Equal(scene.StandingsByBestAttempt(), scene.StandingsRows());
        }

        [Fact]
        public void LongJumpPlaysToTheStandings()
        {
            var scene = LongJump(new[] { 0.7f }, Computers);
            scene.PlayToStandings();
            Assert.All(scene.Attempts(0), distance => Assert.True(distance > 954));
            // Index 3 is the strength-1 computer; its first jump must lie between 904 and 954,
            // below every human jump.
            Assert.InRange(scene.Attempts(3)[0], 929 - 25, 954);
            Assert.Equal(scene.StandingsByBestAttempt(), scene.StandingsRows());
        }

        [Fact]
        public void ShotPutReleasedOutsideTheTimingWindowIsAFoul()
        {
            // One-player session: attempts 0, 1 and 2 release at 0.3, 0.9 and 0.7.
            var scene = ShotPut(new[] { 0.3f, 0.9f, 0.7f });
            scene.PlayToStandings();
            int[] attempts = scene.Attempts(0);
            Assert.Equal(new[] { 0, 0 }, attempts.Take(2));
            Assert.True(attempts[2] > 0);
        }

        [Fact]
        public void HammerNotReleasedIsAFoulAndALaterReleaseThrowsFarther()
        {
            // Attempt 0 waits for 100000 glowing frames, attempt 1 releases after 30 and attempt 2
            // after 150; the 30-frame throw must land at least 500 short of the 150-frame one.
            var scene = HammerThrow(new[] { 100000f, 30f, 150f });
            scene.PlayToStandings();
            int[] attempts = scene.Attempts(0);
            Assert.Equal(0, attempts[0]);
            Assert.InRange(attempts[1], 1, attempts[2] - 500);
        }

        [Fact]
        public void JavelinReleasedPastTheThrowPointIsAFoulAndAnEarlyOneIsShorter()
        {
            // A chooseAt of 2 is expected to score 0 on attempt 0, and the early 0.05 must land at
            // least 500 short of 0.9.
            var scene = Javelin(new[] { 2f, 0.9f, 0.05f });
            scene.PlayToStandings();
            int[] attempts = scene.Attempts(0);
            Assert.Equal(0, attempts[0]);
            Assert.InRange(attempts[2], 1, attempts[1] - 500);
        }

        [Fact]
        public void LongJumpOverTheBoardIsAFoulAndAnEarlyTakeOffIsShorter()
        {
            // 0.9 takes off over the board for a foul, and 0.6 must land at least 5 short of 0.72.
            var scene = LongJump(new[] { 0.9f, 0.6f, 0.72f });
            scene.PlayToStandings();
            int[] attempts = scene.Attempts(0);
            Assert.Equal(0, attempts[0]);
            Assert.InRange(attempts[1], 1, attempts[2] - 5);
        }
    }
}
