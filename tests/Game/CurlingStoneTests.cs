/*
 * Checks how curling stones behave once thrown, using real Rigidbody physics stepped by the engine
 * host. Stone builds a bare stone and Speed reads how fast it moves. The first test compares a
 * plain throw with a swept one over many frames. The second registers two stones with a match and
 * scores them before and after one throw succeeds and the other fails.
 */
using SportGamesCollection.UI.GameUI.Curling;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class CurlingStoneTests
    {
        /// <summary>
        /// Puts the stone on a new object that also carries a Rigidbody, so the physics engine
        /// moves it and Speed can read its velocity.
        /// </summary>
        private static CurlingStoneBehaviour Stone(Vector3 position, int playerId)
        {
            var go = new GameObject("Stone");
            go.AddComponent<Rigidbody>();
            go.transform.position = position;
            var stone = go.AddComponent<CurlingStoneBehaviour>();
            stone.PlayerId = playerId;
            return stone;
        }

        private static float Speed(CurlingStoneBehaviour stone)
        {
            return stone.GetComponent<Rigidbody>().velocity.magnitude;
        }

        /// <summary>
        /// The two stones start 5 units apart and get the same 17-unit impulse; only the second one
        /// is swept, on both sides.
        /// </summary>
        [Fact]
        public void ThrownStoneSlowsToAStandstillAndSweepingCarriesItFurther()
        {
            Fresh.Start();
            var plain = Stone(Vector3.zero, 0);
            var swept = Stone(Vector3.right * 5, 0);
            Assert.True(plain.IsStandingStill);

            plain.GiveStoneImpulse(velocity: 17f, curving: 0, rotation: 0);
            swept.GiveStoneImpulse(velocity: 17f, curving: 0, rotation: 0);
            swept.SweepingLeft = true;
            swept.SweepingRight = true;
            Assert.False(plain.IsStandingStill);

            // After 60 frames the plain stone is below its starting speed, and the swept one is
            // still faster than it.
            EngineHost.Run(60);
            Assert.True(Speed(plain) < 17f);
            Assert.True(Speed(swept) > Speed(plain));

            // Friction alone brings an unswept stone to rest, as the turn waits for.
            EngineHost.Run(600);
            Assert.True(plain.IsStandingStill);
            Assert.Equal(0f, Speed(plain));
        }

        [Fact]
        public void FailedStoneLeavesTheScoringWhileASuccessfulOneStaysInPlay()
        {
            Fresh.Start();
            // The match is made the current one here and reset to null at the end, so the next
            // test starts without it.
            var match = new GloballySharedActiveCurlingMatchData();
            GloballySharedActiveCurlingMatchData.CurrentMatch = match;
            var house = Vector3.forward * 40;
            var kept = Stone(house + Vector3.right * 0.5f, 0);
            var failed = Stone(house + Vector3.right * 0.2f, 0);
            match.ActiveStones.Add(kept);
            match.ActiveStones.Add(failed);
            // Both stones belong to player 0 and lie 0.5 and 0.2 to the side of the house centre,
            // so both count and GetPoints gives 2.
            Assert.Equal(2, match.GetPoints(house, 1.8f, 0.15f, 0));

            kept.GiveStoneImpulse(velocity: 3f, curving: 0, rotation: 1f);
            kept.SweepingLeft = true;
            failed.GiveStoneImpulse(velocity: 3f, curving: 0, rotation: 0);

            // The first throw ends in success and the second in failure, while both stones are
            // still moving.
            kept.FinishSucces();
            failed.FinishFail();

            // The finished throw is no longer swept, but a moving stone slides on until it rests.
            Assert.False(kept.SweepingLeft);
            Assert.False(kept.OutOfGame);
            Assert.False(kept.IsStandingStill);
            // The failed stone is out at once and counts as at rest for the end of the turn.
            Assert.True(failed.OutOfGame);
            Assert.True(failed.IsStandingStill);
            // Only the stone that stayed in play still counts, so the score drops from 2 to 1.
            Assert.Equal(1, match.GetPoints(house, 1.8f, 0.15f, 0));
            GloballySharedActiveCurlingMatchData.CurrentMatch = null;
        }
    }
}
