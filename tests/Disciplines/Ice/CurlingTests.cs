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
        private const int Confirm = 56, Aim = 57, SweepRight = 59, SweepLeft = 60;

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

        [Fact]
        public void ThreePlayerLadderIsThrownEndByEndToTheResult()
        {
            EngineHost.Reset();
            UnityEngine.Random.InitState(7);
            var discipline = Description("CurlingDescription", "Assets/Scenes/Curling.unity", "Assets/Scenes/CurlingSheet01.unity");
            var character = Character(discipline, CurlerPrefab());
            var players = new[]
            {
                new BaseGameLogicMode.PlayerDescription { Character = character, Name = "P1", Flag = 0 },
                new BaseGameLogicMode.PlayerDescription { Character = character, Name = "COM1", Flag = 1, IsComputer = true, ComputerStrength = 0.5f },
                new BaseGameLogicMode.PlayerDescription { Character = character, Name = "COM2", Flag = 2, IsComputer = true, ComputerStrength = 0.5f }
            };
            Persistent(discipline, players);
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
                    foreach (var (name, z) in new[] { ("House", 40f), ("Hog", 10f), ("FreeGuard", 30f), ("Back", 42f) })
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

            int humanThrows = 0, throws = 0;
            bool lineCrossed = false, held = false;
            Action everyFrame = () =>
            {
                if (!Anim(ui.GameStartUI.CanvasRoot).GetBool("Disable")) ui.GameStartUI.ContinueButtonPressed();
                if (Anim(ui.BreakdownUI.CanvasRoot).GetBool("Enable")) ui.BreakdownUI.ContinueButtonPressed();
                var match = GloballySharedActiveCurlingMatchData.CurrentMatch;
                if (match == null) return;
                bool human = ui.GetComponent<CurlingHumanPlayer>() != null;
                // The player aims a little right and confirms, confirms the strength, then sweeps.
                Rewired.ReInputHost.SetAxis(0, Aim, human && match.CurrentPhase == Phases.Aiming ? 0.5f : 0f);
                held = human && !held && (match.CurrentPhase == Phases.Aiming || match.CurrentPhase == Phases.StrengthSelection);
                Rewired.ReInputHost.SetButton(0, Confirm, held);
                Rewired.ReInputHost.SetButton(0, SweepLeft, human && match.CurrentPhase == Phases.Sweeping);
                Rewired.ReInputHost.SetButton(0, SweepRight, human && match.CurrentPhase == Phases.Sweeping);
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
                        throws++;
                        if (human) humanThrows++;
                    }
                }
            };
            RunUntil(() => Standings.Rows[0].Points.Count == 1, 40000, everyFrame, 0.1f);

            // 3 matches, the computers' own without throws; 2 x 3 ends x 8 stones thrown.
            Assert.Equal(48, throws);
            Assert.Equal(24, humanThrows);
            // Every stone stopped where it was let go, short of the free guard line: all failed,
            // so the player's matches stayed 0:0 in every end (a draw is allowed in the ladder).
            var human0 = (BaseGameLogicModeCurling.CurlingPlayerState)logic.PlayerStates[0];
            Assert.Equal(new[] { 0, 0, 0 }, human0.PointsPerEnd);
            Assert.Equal(0, human0.PointsAcrossAllEnds);
            Assert.Equal("P1", Standings.Rows.Last().Player.Name);
            Assert.Equal(0, Standings.Rows.Last().GetSum());
            Assert.Equal(5, Standings.Rows[0].GetSum());
            Assert.StartsWith("COM", Standings.Rows[0].Player.Name);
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
