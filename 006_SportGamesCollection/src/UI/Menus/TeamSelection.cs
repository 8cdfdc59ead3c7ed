/*
 * Lets one player scroll through a list of teams with the vertical UI axis, skipping teams held by
 * sibling selectors. Enabling starts a coroutine that triggers the enable animation and settles
 * the current index. It then polls that player's Rewired input each frame until another component
 * sets TeamSelected. FinishSelection stops the loop and marks the selector finished. Each move
 * wraps around the list, and the index keeps stepping in the same direction while it equals the
 * choice of a sibling that is still choosing or already finished.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI.Menus
{
    public class TeamSelection : MonoBehaviour
    {
        public Animator AnimationController;

        public AudioSource FastClick;

        /// <summary>
        /// True only while the polling loop is running; Backward and Forward ignore input
        /// otherwise, and siblings treat this selector's team as taken.
        /// </summary>
        bool inputActive;

        bool isFinished;

        Player rewiredPlayer;

        /// <summary>
        /// Index into Teams; read by siblings to avoid choosing the same team.
        /// </summary>
        int currentSelection;

        /// <summary>
        /// Set from outside to end the polling loop; MenuStateMachine resets it to false when it
        /// starts.
        /// </summary>
        public bool TeamSelected;

        public List<GameObject> Teams = new List<GameObject>();

        public List<TeamSelection> OtherTeamSelections = new List<TeamSelection>();

        /// <summary>
        /// Is this game object activated automatically on enable with playerId = 0.
        /// </summary>
        public bool ActiveOnEnable = true;

        public bool IsFinished
        {
            get
            {
                return this.isFinished;
            }
        }

        public int CurrentSelection
        {
            get
            {
                return currentSelection;
            }
        }

        private void OnEnable()
        {
            // Input is cleared on each enable so a selector only blocks siblings again once a
            // selection is started.
            this.inputActive = false;
            if (ActiveOnEnable)
            {
                EnableSelection(0);
            }
        }

        public void EnableSelection(int playerId)
        {
            this.StartCoroutine(this.MenuStateMachine(playerId));
        }

        public void FinishSelection()
        {
            // Stopping all coroutines ends the polling loop directly, so TeamSelected does not
            // need to be set first.
            this.StopAllCoroutines();
            if (this.AnimationController)
            {
                this.AnimationController.SetTrigger("Finish");
            }
            this.inputActive = false;
            this.isFinished = true;
        }

        public void Backward()
        {
            if (!this.inputActive)
            {
                return;
            }

            this.FastClick.Play();
            // The old team's Animator gets its out trigger before the index changes and the new
            // one gets its in trigger after, so this order matters.
            this.Teams[this.currentSelection].GetComponent<Animator>().SetTrigger("DisableBackward");
            this.InternBackward();
            this.Teams[this.currentSelection].GetComponent<Animator>().SetTrigger("EnableBackward");
        }

        void InternBackward()
        {
            // Backward increments with wraparound: with 4 teams, index 3 becomes 0.
            if (this.currentSelection < this.Teams.Count - 1)
            {
                this.currentSelection++;
            }
            else
            {
                this.currentSelection = 0;
            }

            foreach (TeamSelection selection in this.OtherTeamSelections)
            {
                // Only siblings that are finished or still choosing block a team. On a clash the
                // step repeats recursively in the same direction.
                if (selection.isFinished || selection.inputActive)
                {
                    if (currentSelection == selection.currentSelection)
                    {
                        this.InternBackward();
                        break;
                    }
                }
            }
        }

        public void Forward()
        {
            if (!this.inputActive)
            {
                return;
            }

            this.FastClick.Play();
            this.Teams[this.currentSelection].GetComponent<Animator>().SetTrigger("DisableForward");
            this.InternForward();
            this.Teams[this.currentSelection].GetComponent<Animator>().SetTrigger("EnableForward");
        }

        void InternForward()
        {
            // Forward decrements with wraparound: with 4 teams, index 0 becomes 3.
            if (this.currentSelection > 0)
            {
                this.currentSelection--;
            }
            else
            {
                this.currentSelection = this.Teams.Count - 1;
            }

            foreach (TeamSelection selection in this.OtherTeamSelections)
            {
                if (selection.isFinished || selection.inputActive)
                {
                    if (currentSelection == selection.currentSelection)
                    {
                        this.InternForward();
                        break;
                    }
                }
            }
        }

        IEnumerator MenuStateMachine(int playerId)
        {
            this.isFinished = false;
            this.inputActive = true;

            if (this.AnimationController)
            {
                this.AnimationController.SetTrigger("Enable");
            }

            // One step back and one forward returns to the start when it is free (2 to 3 to 2),
            // but lands elsewhere when a sibling holds the starting team.
            this.InternBackward();
            this.InternForward();

            // EnabledHard shows the starting team without a directional animation.
            this.Teams[this.currentSelection].GetComponent<Animator>().SetTrigger("EnabledHard");

            this.TeamSelected = false;
            // The player passed to EnableSelection; OnEnable uses player 0 when ActiveOnEnable is
            // set.
            this.rewiredPlayer = ReInput.players.GetPlayer(playerId);

            while (!this.TeamSelected)
            {
                // A positive UIVertical press moves Backward (index up); a negative press moves
                // Forward (index down).
                if (this.rewiredPlayer.GetButtonDown("UIVertical"))
                {
                    this.Backward();
                } else if (this.rewiredPlayer.GetNegativeButtonDown("UIVertical"))
                {
                    this.Forward();
                }

                yield return null;
            }
        }
    }

}
