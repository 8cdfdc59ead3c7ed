/*
 * Computer-controlled curling player that overrides the aiming, strength, sweeping and top-view
 * hooks of CurlingPlayer. If the stone closest to the house center is its own and lies within 1.83
 * units, Aiming aims 2 units back along z from it with a light push. Otherwise it hits the enemy
 * stone nearest the house center that has a clear capsule path, or else the enemy stone nearest
 * the thrower, with a hard push. With no target it throws at random. WaitUntilStrengthIsChosen
 * compares the chosen strength against the match's PushStrength.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SportGamesCollection.UI.GameUI.Curling
{

    public class CurlingAIPlayer : CurlingPlayer
    {
        //Game Logic Data
        CurlingStoneBehaviour selectedEnemyStone;
        /// <summary>
        /// The push strength the AI waits for; Aiming sets it before WaitUntilStrengthIsChosen
        /// reads it.
        /// </summary>
        float calculatedPushStrength;

        /// <summary>
        /// Fixed world point that throws are measured from; both the aim angle and the reachability
        /// casts start here.
        /// </summary>
        readonly Vector3 throwerStartPoint = new Vector3(0.036465585f, 0f, -20.264807f);

        protected override IEnumerator Aiming(AimingResult result)
        {

            yield return new WaitForSeconds(0.5f);

            CurlingStoneBehaviour nearestEnemyStone = GetNearestEnemyStone();
            System.Collections.Generic.List<CurlingStoneBehaviour> reachableStones = GetReachableEnemyStones();
            CurlingStoneBehaviour myScoringStone = GetMyScoringStone();

            // Sorts the reachable stones by distance to the house center using parallel arrays, so
            // index 0 is the stone nearest the center.
            if (reachableStones.Count > 0)
            {
                float[] sortArray = new float[reachableStones.Count];

                for (int i = 0; i < reachableStones.Count; i++)
                {
                    sortArray[i] = Vector3.Distance(reachableStones[i].transform.position, uiController.HouseCenter.position);
                }

                CurlingStoneBehaviour[] sortedStoneArray = reachableStones.ToArray();
                System.Array.Sort(sortArray, sortedStoneArray);

                selectedEnemyStone = sortedStoneArray[0];
            }
            else if (nearestEnemyStone != null)
            {
                selectedEnemyStone = nearestEnemyStone;
            }

            // Guarding this player's own scoring stone is checked before attacking an enemy stone.
            if (myScoringStone)
            {
                float angleToHit = GetAngleFromPoint(myScoringStone.transform.position + new Vector3(0f, 0f, -2f));
                result.Direction = angleToHit;
                result.Rotation = Random.Range(0f, 0.01f);
                calculatedPushStrength = 0.31f;           
            }
            else if (selectedEnemyStone)
            {
                float angleToHit = GetAngleFromStone(selectedEnemyStone);
                result.Direction = angleToHit;
                result.Rotation = Random.Range(0f, 0.01f);
                calculatedPushStrength = 0.55f;
            }
            else
            {
                // With no target, direction and spin are random, and the spin range is ten times
                // wider than for aimed throws.
                result.Direction = Random.Range(-1.5f,1.5f);
                result.Rotation = Random.Range(0f, 0.1f);
                calculatedPushStrength = 0.35f;
            }

            yield return new WaitForSeconds(0.5f);
        }
        
        protected override IEnumerator WaitUntilStrengthIsChosen()
        {
            // Returns once PushStrength reaches the target or the stone has been thrown; with a
            // target of 0.55, it keeps yielding frames while strength is 0.4.
            while (!stoneThrowed)
            {
                if (CurrentMatch.PushStrength >= calculatedPushStrength)
                {
                    yield break;
                }
                yield return null;
            }
        }

        private float GetAngleFromStone(CurlingStoneBehaviour stone)
        {
            return GetAngleFromPoint(stone.transform.position);
        }

        private float GetAngleFromPoint(Vector3 point)
        {
            Vector3 targetToThrow = (point - throwerStartPoint);
            // Vector3.Angle is unsigned (0 to 180 degrees), so the side is restored below from the
            // target's x position.
            float angle = Vector3.Angle(targetToThrow, Athletes.Athletes[0].transform.forward);

            //angle variation
            float errorAngle = Random.Range(-(1f - playerState.Description.ComputerStrength) * playerTweaks.AiAngleVariation, (1f - playerState.Description.ComputerStrength) * playerTweaks.AiAngleVariation);
            // The error range shrinks as ComputerStrength grows: at strength 1 it is zero, and at
            // 0.5 it is plus or minus half of AiAngleVariation.
            angle += errorAngle;

            // Targets left of the athlete get a negative angle, so the sign of Direction gives the
            // side.
            if (point.x < Athletes.Athletes[0].transform.position.x)
            {
                angle *= -1;
            }

            return angle;
        }

        protected override void UpdateSweepingInput()
        {
            // Sweeping stops only while the last stone in ActiveStones is moving and has passed
            // one unit before the house center's z; in every other case, including a stone
            // standing still, both sweep flags are set.
            if (!CurrentMatch.ActiveStones[CurrentMatch.ActiveStones.Count - 1].IsStandingStill)
            {
                if (uiController.HouseCenter.position.z - 1f < CurrentMatch.ActiveStones[CurrentMatch.ActiveStones.Count - 1].transform.position.z)
                {
                    isSweepingLeft = false;
                    isSweepingRight = false;
                    return;
                }
            }

            isSweepingLeft = true;
            isSweepingRight = true;
        }

        /// <summary>
        /// The AI never holds the top view open.
        /// </summary>
        protected override bool CanCloseTopView()
        {
            return true;
        }

        //Custom implemetation
        private CurlingStoneBehaviour GetNearestEnemyStone()
        {
            // Picks the enemy stone in play that is nearest the thrower's current position;
            // returns null if there is none.
            CurlingStoneBehaviour nearestStone = null;

            for (int i = 0; i < CurrentMatch.ActiveStones.Count; i++)
            {
                if (CurrentMatch.ActiveStones[i].PlayerId != playerState.Index)
                {
                    if (!CurrentMatch.ActiveStones[i].OutOfGame)
                    {
                        if (nearestStone == null)
                        {
                            nearestStone = CurrentMatch.ActiveStones[i];
                        }
                        else
                        {
                            Vector3 throwerPos = Athletes.Athletes[0].transform.position;
                            if (Mathf.Abs(Vector3.Distance(nearestStone.transform.position, throwerPos)) > Mathf.Abs(Vector3.Distance(CurrentMatch.ActiveStones[i].transform.position, throwerPos)))
                            {
                                nearestStone = CurrentMatch.ActiveStones[i];
                            }
                        }
                    }
                }
            }
            return nearestStone;
        }

        private System.Collections.Generic.List<CurlingStoneBehaviour> GetReachableEnemyStones()
        {
            System.Collections.Generic.List<CurlingStoneBehaviour> reachableStones = new System.Collections.Generic.List<CurlingStoneBehaviour>();

            for (int i = 0; i < CurrentMatch.ActiveStones.Count; i++)
            {
                if (CurrentMatch.ActiveStones[i].PlayerId != playerState.Index)
                {
                    if (!CurrentMatch.ActiveStones[i].OutOfGame)
                    {
                        RaycastHit hit;

                        // A stone counts as reachable only when the first CurlingStone-layer
                        // collider hit by a 0.285-radius sweep from the start point toward it,
                        // within 100 units, is that stone. Stones shielded by another stone are
                        // therefore left out.
                        Vector3 direction = CurrentMatch.ActiveStones[i].transform.position - throwerStartPoint;

                        // The capsule sits at the start point and is then swept along the throw
                        // direction towards the stone.
                        if (Physics.CapsuleCast(throwerStartPoint, throwerStartPoint, 0.285f, direction, out hit, 100f, LayerMask.GetMask("CurlingStone")))
                        {
                            if (hit.transform.gameObject == CurrentMatch.ActiveStones[i].gameObject)
                            {
                                reachableStones.Add(CurrentMatch.ActiveStones[i]);
                            }
                        }
                    }
                }
            }

            return reachableStones;
        }

        private CurlingStoneBehaviour GetMyScoringStone()
        {
            // Considers stones of all players still in play, so the method returns a stone only
            // when this player holds the stone closest to the house center.
            System.Collections.Generic.List<CurlingStoneBehaviour> stoneToCheck = new System.Collections.Generic.List<CurlingStoneBehaviour>();

            for (int i = 0; i < CurrentMatch.ActiveStones.Count; i++)
            {
                if (!CurrentMatch.ActiveStones[i].OutOfGame)
                {
                    stoneToCheck.Add(CurrentMatch.ActiveStones[i]);
                }
            }

            float[] sortArray = new float[stoneToCheck.Count];

            for (int i = 0; i < stoneToCheck.Count; i++)
            {
                sortArray[i] = Vector3.Distance(stoneToCheck[i].transform.position, uiController.HouseCenter.position);
            }

            CurlingStoneBehaviour[] sortedStoneArray = stoneToCheck.ToArray();
            System.Array.Sort(sortArray, sortedStoneArray);

            // That stone must also lie within 1.83 units of the house center; an empty list
            // returns null.
            if (sortedStoneArray.Length > 0 && sortedStoneArray[0].PlayerId == playerState.Index && (Vector3.Distance(sortedStoneArray[0].transform.position, uiController.HouseCenter.position) < 1.83f))
            {
                return sortedStoneArray[0];
            }

            return null;
        }

        private void OnDrawGizmos()
        {
        }
    }
}
