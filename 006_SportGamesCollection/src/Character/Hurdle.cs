/*
 * Drives one hurdle's look and feedback: SetColor picks a material by team, SetSave marks the
 * hurdle as cleared, and Hit or Perfect choose their animation and sound from that flag.
 */
using SportGamesCollection.GameLogic;
using UnityEngine;

namespace SportGamesCollection.Character
{
    public class Hurdle : MonoBehaviour
    {
        public GameObject HurdleRoot;
        public MeshRenderer Renderer;
        public AudioSource SFXHit;
        public AudioSource SFXJump;
        public Material HurdleTeam1;
        public Material HurdleTeam2;
        public Material HurdleTeam3;
        public Material HurdleTeam4;

        private Animator animator;
        /// <summary>
        /// Set only by SetSave and never cleared in this class, so a hurdle stays saved once
        /// marked.
        /// </summary>
        private bool wasSave;

        public bool WasSave => wasSave;

        private void Start() => animator = GetComponent<Animator>();

        public void SetColor(int team)
        {
            // Any team value other than the first three falls through to the Team4 material.
            var material = team switch
            {
                TeamFlag.Team1 => HurdleTeam1,
                TeamFlag.Team2 => HurdleTeam2,
                TeamFlag.Team3 => HurdleTeam3,
                _ => HurdleTeam4
            };
            if (Renderer != null)
            {
                // Renderer.materials hands back a copy of the array, so the edited array must be
                // assigned back for the change to show.
                var materials = Renderer.materials;
                materials[0] = material;
                Renderer.materials = materials;
            }
        }

        public void SetSave() => wasSave = true;

        public void Hit()
        {
            // If the Animator is missing, even an unsaved hurdle plays the jump sound instead of
            // the hit.
            if (!wasSave && animator != null)
            {
                animator.SetTrigger("Hit");
                SFXHit.Play();
            }
            else
                SFXJump.Play();
        }

        public void Perfect()
        {
            if (wasSave && animator != null)
                animator.SetTrigger("Perfect");
        }
    }
}
