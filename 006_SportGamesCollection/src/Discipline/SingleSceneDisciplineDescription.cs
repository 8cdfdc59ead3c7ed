/*
 * Base for discipline assets that load one scene additively and then hand control to the game
 * logic inside it. PrepareDiscipline runs as a coroutine: it freezes time, shows the loading
 * screen, loads the scene, runs the AdditionalDisciplinePreparation hook, then starts
 * BaseGameLogicMode.Instance initialization and waits for its OnInitializationFinished event
 * before hiding the loading screen and restoring a time scale of 1. The loaded scene's logic
 * registers itself as Instance in its Awake, and its InitializationCoroutine throws if time is not
 * frozen.
 */
using System.Collections;
using SportGamesCollection.GameLogic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALTERO.Logging;
using VALTERO.Tools;

namespace SportGamesCollection.Discipline
{
    public abstract class SingleSceneDisciplineDescription : DisciplineDescription
    {
        private const string LoadingScreenTag = "DisciplineSetup";
        private static readonly ILogContext Log = new LogContext("SingleSceneDisciplineDescription");
        public SerializableSceneReference SceneAsset;

        protected SingleSceneDisciplineDescription()
        {
        }

        /// <summary>
        /// The id is the hash of the scene name, so two descriptions pointing at the same scene
        /// share an id.
        /// </summary>
        public override int UniqueCourseId => SceneAsset.SceneName.GetHashCode();

        public override IEnumerator PrepareDiscipline(DisciplinePreparationParams preparationParams)
        {
            // Freeze time so nothing will happen while loading...
            Time.timeScale = 0f;

            // Explicitly show the loading image and wait until it is ready to proceed.
            UI.LoadingScreen.BeginLoading(LoadingScreenTag);
            yield return UI.LoadingScreen.WaitForLoadingScreenVisibleCoroutine();

            // As the last action before actual loading, request setting timeScale to 0 so LoadSceneAsync finishes.
            Time.timeScale = 0f;

            Log.I("Loading scene {0} for {1}", SceneAsset.ScenePath, GetType());
            yield return SceneManager.LoadSceneAsync(SceneAsset.ScenePath, LoadSceneMode.Additive);

            yield return AdditionalDisciplinePreparation();

            // The lambda captures this local, so the loop below sees it turn true when the event
            // fires; the same delegate is kept so RemoveListener can detach exactly it.
            bool finishedInit = false;
            UnityEngine.Events.UnityAction initializationFinished = () => { finishedInit = true; };

            BaseGameLogicMode.Instance.OnInitializationFinished.AddListener(initializationFinished);
            BaseGameLogicMode.Instance.BeginInitialization(preparationParams.Players.ToArray());

            while (!finishedInit)
            {
                yield return null;
            }

            BaseGameLogicMode.Instance.OnInitializationFinished.RemoveListener(initializationFinished);

            UI.LoadingScreen.FinishLoading(LoadingScreenTag);

            // Resume the time.
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Hook for subclasses, run after the scene has loaded and before game logic
        /// initialization; the default finishes immediately.
        /// </summary>
        protected virtual IEnumerator AdditionalDisciplinePreparation()
        {
            yield break;
        }
    }
}
