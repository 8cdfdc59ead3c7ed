using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SportGamesCollection.UI
{
    /// <summary>
    /// Loading screen driven by the loads in progress, each named by its tag. It shows while any
    /// load is still running. The loads are kept apart from the screen object, so a load may begin
    /// before the screen has awoken (the boot does so) and the screen picks it up then.
    /// </summary>
    public class LoadingScreen : MonoBehaviour
    {
        public static LoadingScreen Instance { get; private set; }

        public Animator StateMachine;

        private static readonly List<string> loadingTags = new List<string>();

        private int loadingOperationsParameterId;

        /// <summary>
        /// Calls must pair with FinishLoading of the same tag. One tag may be begun more than once;
        /// each FinishLoading of it ends one of them.
        /// </summary>
        public static void BeginLoading(string tag)
        {
            loadingTags.Add(tag);
            UpdateStateMachine();
        }

        /// <summary>
        /// A tag that is not loading ends nothing, so it cannot hide another load's screen.
        /// </summary>
        public static void FinishLoading(string tag)
        {
            if (!loadingTags.Remove(tag))
            {
                Debug.LogWarningFormat("LoadingScreen: FinishLoading(\"{0}\") without a BeginLoading of that tag", tag);
                return;
            }
            UpdateStateMachine();
        }

        public static bool IsLoading
        {
            get
            {
                return loadingTags.Count > 0;
            }
        }

        /// <summary>
        /// The screen is drawn at the end of the frame in which the load began; this waits for
        /// that. It waits in real frames, so it also ends while Time.timeScale is 0.
        /// </summary>
        public static IEnumerator WaitForLoadingScreenVisibleCoroutine()
        {
            yield return new WaitForEndOfFrame();
        }

        private static void UpdateStateMachine()
        {
            if (Instance != null && Instance.StateMachine != null)
            {
                Instance.StateMachine.SetInteger(Instance.loadingOperationsParameterId, loadingTags.Count);
            }
        }

        void Awake()
        {
            LoadingScreen.Instance = this;
            // The parameter name is hashed once so later updates avoid a string lookup.
            this.loadingOperationsParameterId = Animator.StringToHash("LoadingOperations");
            UpdateStateMachine();
        }

        private void OnDestroy()
        {
            if (LoadingScreen.Instance == this)
            {
                LoadingScreen.Instance = null;
            }
        }
    }
}
