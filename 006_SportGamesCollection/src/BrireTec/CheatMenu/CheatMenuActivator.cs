/*
 * At startup, and only in the editor or when the command line contains "-developer", creates one
 * persistent GameObject holding a disabled CheatMenu component and an activator. Each frame the
 * activator flips the menu's enabled flag when End is pressed or player 0's "CheatMenu" button
 * fires, then raises a static event with the new state.
 */
using JetBrains.Annotations;
using UnityEngine;
using VALTERO.Tools;

namespace BrireTec.CheatMenu
{
    [UsedImplicitly]
    public class CheatMenuActivator : MonoBehaviour
    {
        /// <summary>
        /// Set once the root exists, so later calls to ActivateCheatMenu create no second root.
        /// </summary>
        private static GameObject cheatMenuRoot;

        private static readonly CheatMenuStateChanged OnCheatMenuStateChanged = new CheatMenuStateChanged();

        private static bool IsCheatMenuEnabled => Application.isEditor ||
                                                  SystemEnvironment.CommandLine.Contains("-developer");

        /// <summary>
        /// Rewired is only queried once ReInput.isReady, so the End key works before Rewired has
        /// started.
        /// </summary>
        private bool Open => Input.GetKeyDown(KeyCode.End) || (Rewired.ReInput.isReady &&
                                                              Rewired.ReInput.players.GetPlayer(0)
                                                                  .GetButtonDown("CheatMenu"));

        [RuntimeInitializeOnLoadMethod]
        [UsedImplicitly]
        private static void ActivateCheatMenu()
        {
            if (cheatMenuRoot == null && IsCheatMenuEnabled)
            {
                cheatMenuRoot = new GameObject("$CheatMenu");
                DontDestroyOnLoad(cheatMenuRoot);
                cheatMenuRoot.SetActive(false);
                cheatMenuRoot.AddComponent<VALTERO.CheatMenu.CheatMenu>().enabled = false;
                cheatMenuRoot.AddComponent<CheatMenuActivator>();
                cheatMenuRoot.SetActive(true);
            }
        }

        public class CheatMenuStateChanged : UnityEngine.Events.UnityEvent<bool>
        {
        }

        private void Update()
        {
            if (Open)
            {
                var state = GetComponent<VALTERO.CheatMenu.CheatMenu>().enabled;
                GetComponent<VALTERO.CheatMenu.CheatMenu>().enabled = !state;
                OnCheatMenuStateChanged.Invoke(!state);
            }
        }
    }
}
