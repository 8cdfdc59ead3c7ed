/*
 * Colours the ball for a team by replacing the first material on the skinned mesh found under
 * BallRoot.
 */
using SportGamesCollection.GameLogic;
using UnityEngine;

namespace SportGamesCollection.Character
{
    public class Ball : MonoBehaviour
    {
        public GameObject BallRoot;
        public GameObject TrailRoot;
        public Material BallTeam1;
        public Material BallTeam2;
        public Material BallTeam3;
        public Material BallTeam4;

        public void SetColor(int team)
        {
            Material teamColor = null;
            // Team1 to Team3 get their own materials; any other value, Team4 or not, uses
            // BallTeam4.
            switch (team)
            {
                case TeamFlag.Team1:
                    teamColor = BallTeam1;
                    break;
                case TeamFlag.Team2:
                    teamColor = BallTeam2;
                    break;
                case TeamFlag.Team3:
                    teamColor = BallTeam3;
                    break;
                default:
                    teamColor = BallTeam4;
                    break;
            }

            // Nothing changes if BallRoot has no skinned renderer in its children.
            // renderer.materials returns a copy, so the array is edited and then assigned back.
            var renderer = BallRoot.GetComponentInChildren<SkinnedMeshRenderer>();
            if (renderer != null)
            {
                Material[] mats = renderer.materials;
                mats[0] = teamColor;
                renderer.materials = mats;
            }
        }
    }
}
