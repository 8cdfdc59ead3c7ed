/*
 * Plays the start countdown overlay by polling the current skier's Three, Two, One and Go flags
 * each frame and firing the matching animator trigger, and hides it again with its state reset.
 */
using System.Collections;
using SportGamesCollection.GameLogic;
using UnityEngine;

namespace SportGamesCollection.UI.GameUI.Skiing
{
    public class SkiingCountdownUIController : MonoBehaviour
    {
        [Tooltip("CountdownUICanvas")]
        public GameObject CanvasRoot;

        public BaseGameLogicModeSkiing GameLogic;
        public SkiingGeneralUIController GeneralUI;
        
        // control flags
        private bool gotThree = false;
        private bool gotTwo = false;
        private bool gotOne = false;
        private bool gotGo = false;

        /// <summary>
        /// At most one step fires per frame, in the order Three, Two, One, Go. Three to One are
        /// cleared on the skier once consumed, while Go is left set, and the coroutine ends on the
        /// frame after Go.
        /// </summary>
        public IEnumerator Show()
        {
            CanvasRoot.SetActive(true);
            CanvasRoot.GetComponentInChildren<Animator>().SetBool("Enable", true);
            while (!gotGo)
            {
                if (SkiingCharReset.Skier.CurrentSkier.Three && !gotThree) {
                    CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Three");
                    SkiingCharReset.Skier.CurrentSkier.Three = false;
                    gotThree = true;
                }
                else if (SkiingCharReset.Skier.CurrentSkier.Two && !gotTwo) {
                    CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Two");
                    SkiingCharReset.Skier.CurrentSkier.Two = false;
                    gotTwo = true;
                }
                else if (SkiingCharReset.Skier.CurrentSkier.One && !gotOne) {
                    CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("One");
                    SkiingCharReset.Skier.CurrentSkier.One = false;
                    gotOne = true;
                }
                else if (SkiingCharReset.Skier.CurrentSkier.Go && !gotGo) {
                    CanvasRoot.GetComponentInChildren<Animator>().SetTrigger("Go");
                    gotGo = true;
                }
                
                
                yield return null;
            }
        }

        /// <summary>
        /// Clears the control flags so the next Show waits again; without this, Show returns at
        /// once because gotGo is still true.
        /// </summary>
        public void Hide() {
            gotThree = false;
            gotTwo = false;
            gotOne = false;
            gotGo = false;
            CanvasRoot.SetActive(false);
        }
    }
}
