using System;
using System.Linq;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI.GameUI.Curling;
using UnityEngine;
using Xunit;
using static Tests.Disciplines.DisciplineStage;
using static Tests.Disciplines.Ice.IceScene;
using Phases = SportGamesCollection.UI.GameUI.Curling.GloballySharedActiveCurlingMatchData.Phases;

namespace Tests.Disciplines.Ice
{
    public class CurlingTests
    {
        private const int Confirm = 56, SweepRight = 59, SweepLeft = 60;

        /// <summary>
        /// A curler as its prefab is built: animator, body, the stone in hand (a renderer and its
        /// LOD) and the rig path to the hand bone the thrown stone is placed from.
        /// </summary>
        private static GameObject CurlerPrefab()
        {
            var curler = new GameObject("Curler");
            curler.AddComponent<Animator>();
            curler.AddComponent<Rigidbody>();
            var athlete = curler.AddComponent<CurlingAthlete>();
            athlete.StoneRenderer = new GameObject("Stone").AddComponent<MeshRenderer>();
            athlete.StoneRendererLOD = new GameObject("StoneLOD").AddComponent<MeshRenderer>();
            athlete.StoneRenderer.sharedMaterials = athlete.StoneRendererLOD.sharedMaterials = new[] { new Material((Shader)null) };
            athlete.StoneRenderer.transform.SetParent(curler.transform, false);
            athlete.StoneRendererLOD.transform.SetParent(curler.transform, false);
            Transform bone = curler.transform;
            foreach (int index in new[] { 0, 2, 0, 0, 2, 0, 0, 1, 0 })
            {
                while (bone.childCount <= index) new GameObject("Bone").transform.SetParent(bone, false);
                bone = bone.GetChild(index);
            }
            return curler;
        }

        /// <summary>
        /// A curling game of these players on a sheet as the scenes would hold it, played until
        /// the result stands: the thrower starts at z -20, the throw line at -17, the free guard
        /// line at 60, the house (radius 1.8) at 66 and the back line at 68. A human aims
        /// straight, pushes as hard as strength(his Rewired player, end) says (0 to 1, held on the
        /// strength bar) and sweeps both sides. The engine's part is played: the sliding thrower
        /// enters the throw line's trigger and the unhand clip raises its event.
        /// </summary>
        private static GameLogicModeCurling Play(BaseGameLogicMode.PlayerDescription[] players, Func<int, int, float> strength, int maxFrames, out int throws, out int humanThrows)
        {
            EngineHost.Reset();
            UnityEngine.Random.InitState(7);
            var discipline = Description("CurlingDescription", "Assets/Scenes/Curling.unity", "Assets/Scenes/CurlingSheet01.unity");
            var character = Character(discipline, CurlerPrefab());
            foreach (var p in players) p.Character = character;
            Persistent(discipline, players, 3);
            var stone = new GameObject("CurlingStone");
            stone.SetActive(false);
            stone.AddComponent<Rigidbody>();
            stone.AddComponent<CurlingStoneBehaviour>();

            CurlingUIController ui = null;
            Collider throwLine = null;
            EngineHost.SetSceneContent("Assets/Scenes/Curling.unity", scene =>
            {
                new GameObject("Logic").AddComponent<GameLogicModeCurling>();
                Add<CurlingDifficultyConfiguration>(new GameObject("Difficulty"), d => d.StrengthBarFillSpeed = 0.5f);
                ui = Add<CurlingUIController>(new GameObject("UI"), c =>
                {
                    c.PlayerTweaks = new CurlingPlayer.CurlingPlayerTweaks { CurlingStone = stone };
                    c.CurlingStoneMaterial = new Material[3];
                    c.StoneRadius = 0.15f;
                    c.HouseOuterRadius = 1.8f;
                    c.SpawnPointThrower = new GameObject("Thrower").transform;
                    c.SpawnPointThrower.position = new Vector3(0f, 0f, -20f);
                    foreach (var (name, z) in new[] { ("House", 66f), ("Hog", 10f), ("FreeGuard", 60f), ("Back", 68f) })
                    {
                        var t = new GameObject(name).transform;
                        t.position = new Vector3(0f, 0f, z);
                        if (name == "House") c.HouseCenter = t; else if (name == "Hog") c.HogLine = t; else if (name == "FreeGuard") c.FreeGuardLine = t; else c.BackLine = t;
                    }
                });
                ui.GeneralUI.TotalPoints = players.Select(p =>
                {
                    var text = new GameObject("Points").AddComponent<TMPro.TextMeshProUGUI>();
                    text.transform.SetParent(new GameObject("Panel").transform, false);
                    return text;
                }).ToArray();
            });
            EngineHost.SetSceneContent("Assets/Scenes/CurlingSheet01.unity", scene =>
            {
                throwLine = new GameObject("ThrowLineTrigger").AddComponent<BoxCollider>();
                throwLine.isTrigger = true;
                throwLine.transform.position = new Vector3(0f, 0f, -17f);
            });
            Load(discipline, players, 2000);
            var logic = (GameLogicModeCurling)BaseGameLogicMode.Instance;

            int humans = 0, all = 0;
            bool lineCrossed = false, held = false;
            Action everyFrame = () =>
            {
                if (!Anim(ui.GameStartUI.CanvasRoot).GetBool("Disable")) ui.GameStartUI.ContinueButtonPressed();
                if (Anim(ui.BreakdownUI.CanvasRoot).GetBool("Enable")) ui.BreakdownUI.ContinueButtonPressed();
                var match = GloballySharedActiveCurlingMatchData.CurrentMatch;
                if (match == null) return;
                var human = ui.GetComponent<CurlingHumanPlayer>();
                if (human != null)
                {
                    // Confirm is tapped to end the aiming, held on the strength bar up to the
                    // push wanted and let go; then both sides are swept.
                    int id = human.RewiredPlayer.id;
                    var state = (BaseGameLogicModeCurling.CurlingPlayerState)logic.PlayerStates.First(s => s.Description.ControllingReWiredPlayerId == id && !s.Description.IsComputer);
                    held = match.CurrentPhase == Phases.Aiming ? !held
                        : match.CurrentPhase == Phases.StrengthSelection && (!held || match.PushStrength < strength(id, state.EndIndex));
                    Rewired.ReInputHost.SetButton(id, Confirm, held);
                    Rewired.ReInputHost.SetButton(id, SweepLeft, match.CurrentPhase == Phases.Sweeping);
                    Rewired.ReInputHost.SetButton(id, SweepRight, match.CurrentPhase == Phases.Sweeping);
                }
                if (match.CurrentPhase != Phases.Inrun) { lineCrossed = false; return; }
                foreach (var team in logic.Athletes)
                {
                    var thrower = team.Athletes[0];
                    // Physics: the sliding thrower enters the throw line's trigger.
                    if (!lineCrossed && thrower.activeInHierarchy && thrower.transform.position.z >= throwLine.transform.position.z)
                    {
                        lineCrossed = true;
                        thrower.SendMessage("OnTriggerEnter", throwLine);
                    }
                    // Animation: the unhand clip's event, once the throw has started it.
                    var animator = thrower.GetComponent<Animator>();
                    if (thrower.activeInHierarchy && lineCrossed && animator.GetBool("Unhand"))
                    {
                        animator.ResetTrigger("Unhand");
                        thrower.GetComponent<CurlingAthlete>().Unhand();
                        all++;
                        if (human != null) humans++;
                    }
                }
            };
            RunUntil(() => Standings.Rows[0].Points.Count == 1, maxFrames, everyFrame, 0.1f);
            throws = all;
            humanThrows = humans;
            return logic;
        }

        [Fact]
        public void ThreePlayerLadderIsThrownEndByEndToTheResult()
        {
            var players = new[]
            {
                new BaseGameLogicMode.PlayerDescription { Name = "P1", Flag = 0 },
                new BaseGameLogicMode.PlayerDescription { Name = "COM1", Flag = 1, IsComputer = true, ComputerStrength = 0.5f },
                new BaseGameLogicMode.PlayerDescription { Name = "COM2", Flag = 2, IsComputer = true, ComputerStrength = 0.5f }
            };
            // The player pushes softly, except in the second end of each match, where he pushes
            // at full strength.
            var logic = Play(players, (id, end) => end == 1 ? 1f : 0f, 40000, out int throws, out int humanThrows);

            // 3 matches, the computers' own without throws; 2 x 3 ends x 8 stones thrown.
            Assert.Equal(48, throws);
            Assert.Equal(24, humanThrows);
            // A soft push, swept all the way, stops a metre short of the tee; the computers stop
            // sweeping a metre short of it and glide past the tee. Both are in the house, the
            // player's closer: he scores his 4 stones. A full push slides past the back line to
            // the pile, and the computer scores.
            var ends = logic.PlayerStates.Select(s => ((BaseGameLogicModeCurling.CurlingPlayerState)s).PointsPerEnd.ToArray()).ToArray();
            Assert.Equal(new[] { 4, 0, 4 }, ends[0]);
            Assert.True(ends[2][0] == 0 && ends[2][1] > 0 && ends[2][2] == 0);
            Assert.Equal("P1", Standings.Rows[0].Player.Name);
        }

        [Fact]
        public void TwoHumansOnRewiredPlayersZeroAndTwoPlayTheirDuelToAWinner()
        {
            var players = new[]
            {
                new BaseGameLogicMode.PlayerDescription { Name = "P1", Flag = 0, ControllingReWiredPlayerId = 0 },
                new BaseGameLogicMode.PlayerDescription { Name = "P3", Flag = 2, ControllingReWiredPlayerId = 2 }
            };
            // P1 pushes softly into the house, P3 at full strength past the back line.
            var logic = Play(players, (id, end) => id == 2 ? 1f : 0f, 20000, out int throws, out int humanThrows);

            Assert.Equal(24, humanThrows);
            Assert.Equal(new[] { 4, 4, 4 }, ((BaseGameLogicModeCurling.CurlingPlayerState)logic.PlayerStates[0]).PointsPerEnd);
            Assert.Equal(0, ((BaseGameLogicModeCurling.CurlingPlayerState)logic.PlayerStates[1]).PointsAcrossAllEnds);
            Assert.Equal("P1", Standings.Rows[0].Player.Name);
        }

        private static CurlingStoneBehaviour Stone(float distanceFromHouse, int playerId, Vector3 house)
        {
            var go = new GameObject("Stone");
            go.AddComponent<Rigidbody>();
            go.transform.position = house + new Vector3(distanceFromHouse * 0.6f, 0f, distanceFromHouse * 0.8f);
            var stone = go.AddComponent<CurlingStoneBehaviour>();
            stone.PlayerId = playerId;
            GloballySharedActiveCurlingMatchData.CurrentMatch.ActiveStones.Add(stone);
            return stone;
        }

        [Fact]
        public void OnlyTheClosestStonesOwnerScoresEachOfHisStonesTouchingTheHouseBeforeTheFirstOpposingOne()
        {
            EngineHost.Reset();
            var house = new Vector3(0f, 0f, 40f);
            GloballySharedActiveCurlingMatchData.CurrentMatch = new GloballySharedActiveCurlingMatchData();
            var match = GloballySharedActiveCurlingMatchData.CurrentMatch;
            Stone(0.5f, 0, house);
            Stone(1.2f, 0, house);
            Stone(1.94f, 0, house);
            Stone(1.96f, 0, house);
            // A stone counts while it touches the house: centre within house plus stone radius.
            Assert.Equal(3, match.GetPoints(house, 1.8f, 0.15f, 0));
            Assert.Equal(0, match.GetPoints(house, 1.8f, 0.15f, 1));
            Stone(1.0f, 1, house);
            Assert.Equal(1, match.GetPoints(house, 1.8f, 0.15f, 0));
            var closest = Stone(0.1f, 1, house);
            Assert.Equal(0, match.GetPoints(house, 1.8f, 0.15f, 0));
            Assert.Equal(1, match.GetPoints(house, 1.8f, 0.15f, 1));
            closest.FinishFail();
            Assert.Equal(1, match.GetPoints(house, 1.8f, 0.15f, 0));
            GloballySharedActiveCurlingMatchData.CurrentMatch = null;
        }

        private static BaseGameLogicModeCurling.MatchesResult PlayComputers(int count, int seed, out GameLogicModeCurling logic)
        {
            EngineHost.Reset();
            UnityEngine.Random.InitState(seed);
            var players = Enumerable.Range(0, count).Select(i => new BaseGameLogicMode.PlayerDescription
                { Name = "COM" + i, Flag = i, IsComputer = true, ComputerStrength = 0.5f }).ToArray();
            var l = logic = new GameObject("Logic").AddComponent<GameLogicModeCurling>();
            BaseGameLogicModeCurling.MatchesResult result = null;
            logic.AllMatchesCompleted.AddListener((done, r) => { result = r; done(); });
            Time.timeScale = 0f;
            logic.BeginInitialization(players);
            RunUntil(() => l.IsInitialized, 50);
            Time.timeScale = 1f;
            logic.BeginGame();
            RunUntil(() => result != null, 50);
            return result;
        }

        [Fact]
        public void DuelsAndKnockoutMatchesGetExtraEndsUntilDecidedWhileLadderMatchesMayEndLevel()
        {
            bool extended = false;
            for (int seed = 0; seed < 12; seed++)
            {
                var duel = ((BaseGameLogicModeCurling.DuelResult)PlayComputers(2, seed, out var logic)).Result;
                Assert.NotEqual(duel.Player1Result, duel.Player2Result);
                var ends = ((BaseGameLogicModeCurling.CurlingPlayerState)logic.PlayerStates[0]).PointsPerEnd;
                extended |= ends.Count > 3;
                Assert.Equal(duel.Player1Result, ends.Sum());
                // The match's breakdown ranks its winner first, whichever row he stands in.
                var rows = new CurlingBaseUIController.MatchIntermediateResultsBreakdown(logic, duel);
                Assert.Equal(duel.Player1Result > duel.Player2Result ? new[] { 1, 2 } : new[] { 2, 1 }, new[] { rows.GetRank(0), rows.GetRank(1) });
            }
            Assert.True(extended);

            bool level = false;
            for (int seed = 0; seed < 12; seed++)
            {
                var ladder = (BaseGameLogicModeCurling.LadderResult)PlayComputers(3, seed, out var logic);
                // Round robin 1-2, 0-1, 0-2, three ends each, standings by points won.
                Assert.Equal(new[] { "1-2", "0-1", "0-2" }, ladder.PlayedMatches.Select(m => m.Player1Index + "-" + m.Player2Index));
                level |= ladder.PlayedMatches.Any(m => m.Player1Result == m.Player2Result);
                var sums = ladder.Placements.Select(p => p.PointsSum).ToArray();
                Assert.Equal(sums.OrderByDescending(x => x), sums);
                Assert.Equal(ladder.PlayedMatches.Sum(m => m.Player1Result + m.Player2Result), sums.Sum());
            }
            Assert.True(level);

            var cup = (BaseGameLogicModeCurling.TournamentResult)PlayComputers(4, 3, out _);
            // Semi-finals 1-2 and 0-3; winners meet in the final, losers play for third place.
            Func<BaseGameLogicModeCurling.MatchResult, int> winner = m => m.Player1Result > m.Player2Result ? m.Player1Index : m.Player2Index;
            Func<BaseGameLogicModeCurling.MatchResult, int> loser = m => m.Player1Result > m.Player2Result ? m.Player2Index : m.Player1Index;
            Assert.Equal(new[] { winner(cup.FirstSemifinals), winner(cup.SecondSemifinals) }, new[] { cup.Finals.Player1Index, cup.Finals.Player2Index });
            Assert.Equal(new[] { loser(cup.FirstSemifinals), loser(cup.SecondSemifinals) }, new[] { cup.ThirdPlace.Player1Index, cup.ThirdPlace.Player2Index });
        }
    }
}
