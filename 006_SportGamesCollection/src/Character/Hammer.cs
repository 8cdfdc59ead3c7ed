/*
 * Colours the hammer for a team by swapping the first material on the skinned mesh found under
 * HammerRoot.
 */
using SportGamesCollection.GameLogic;
using UnityEngine;

namespace SportGamesCollection.Character
{
    public class Hammer : MonoBehaviour
    {
        public GameObject ParticleEffect;
        public GameObject HammerRoot;
        public Material HammerTeam1;
        public Material HammerTeam2;
        public Material HammerTeam3;
        public Material HammerTeam4;

        public void SetColor(int team)
        {
            Material teamColor = null;
            // Team1 to Team3 map to their own materials, and every other value, including Team4,
            // falls to HammerTeam4.
            switch (team)
            {
                case TeamFlag.Team1:
                    teamColor = HammerTeam1;
                    break;
                case TeamFlag.Team2:
                    teamColor = HammerTeam2;
                    break;
                case TeamFlag.Team3:
                    teamColor = HammerTeam3;
                    break;
                default:
                    teamColor = HammerTeam4;
                    break;
            }

            // Without a skinned renderer below HammerRoot the call does nothing. The copied
            // materials array must be assigned back for the change to show.
            var renderer = HammerRoot.GetComponentInChildren<SkinnedMeshRenderer>();
            if (renderer != null)
            {
                Material[] mats = renderer.materials;
                mats[0] = teamColor;
                renderer.materials = mats;
            }
        }
    }
}
