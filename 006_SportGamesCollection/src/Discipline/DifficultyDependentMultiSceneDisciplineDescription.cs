/*
 * Prepares a discipline made of a base scene plus one track scene picked by difficulty, with the
 * game paused behind a loading screen. PrepareDiscipline runs as a coroutine: it waits for the
 * loading screen, loads the base scene additively, then loads PerDifficultyTrackScenes[0] to [4]
 * for Difficult01 to Difficult05. It makes either the track or the base scene active and runs
 * AdditionalDisciplinePreparation. It then starts game-logic initialization and waits for the
 * finished event before hiding the loading screen and setting time scale back to 1.
 */
using System.Collections;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using VALTERO.Logging;
using VALTERO.Tools;
using VALTERO.Versioning;
using SportGamesCollection.GameLogic;
using SportGamesCollection.UI;
using UnityEngine;

namespace SportGamesCollection.Discipline
{
    public abstract class DifficultyDependentMultiSceneDisciplineDescription : DisciplineDescription
    {
        private const string LoadingScreenTag = "DisciplineSetup";
        private static readonly ILogContext Log = new LogContext("DifficultyDependentMultiSceneDisciplineDescription");
        
        public SerializableSceneReference SceneAsset;
        public SerializableSceneReference[] PerDifficultyTrackScenes;
        /// <summary>
        /// Set during PrepareDiscipline to the track scene that was loaded; hidden from the
        /// inspector.
        /// </summary>
        [HideInInspector] public SerializableSceneReference loadedTrack;

        /// <summary>
        /// True makes the loaded track the active scene; false makes the base scene active right
        /// after it loads.
        /// </summary>
        public bool SetActiveSceneToDifficultScene = true;

        /// <summary>
        /// Derived from the base scene name only, so all difficulties share it;
        /// GetUniqueDisciplineDifficultId adds the level.
        /// </summary>
        public override int UniqueCourseId => SceneAsset.SceneName.GetHashCode();

        public override IEnumerator PrepareDiscipline(DisciplinePreparationParams preparationParams)
        {
            Time.timeScale = 0;
            LoadingScreen.BeginLoading(LoadingScreenTag);
            yield return LoadingScreen.WaitForLoadingScreenVisibleCoroutine();
            // Applied again after the wait, so time is stopped for the scene loads whatever
            // happened to it while the screen appeared.
            Time.timeScale = 0;

            Log.I("Loading scene {0} for {1}", SceneAsset.ScenePath, GetType());
            yield return SceneManager.LoadSceneAsync(SceneAsset.ScenePath, LoadSceneMode.Additive);
            
            if (!SetActiveSceneToDifficultScene)
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(SceneAsset.SceneName));
            }

            // A difficulty outside Difficult01 to Difficult05 loads no track and leaves
            // loadedTrack unchanged. The array needs an entry at each index used, so Difficult03
            // reads index 2.
            switch (preparationParams.Difficulty)
            {
                case DifficultLevel.Difficult01:
                    yield return SceneManager.LoadSceneAsync(PerDifficultyTrackScenes[0].ScenePath, LoadSceneMode.Additive);
                    loadedTrack = PerDifficultyTrackScenes[0];
                    if (SetActiveSceneToDifficultScene)
                    {
                        SceneManager.SetActiveScene(SceneManager.GetSceneByName(loadedTrack.SceneName));
                    }
                    break;
                case DifficultLevel.Difficult02:
                    yield return SceneManager.LoadSceneAsync(PerDifficultyTrackScenes[1].ScenePath, LoadSceneMode.Additive);
                    loadedTrack = PerDifficultyTrackScenes[1];
                    if (SetActiveSceneToDifficultScene)
                    {
                        SceneManager.SetActiveScene(SceneManager.GetSceneByName(loadedTrack.SceneName));
                    }
                    break;
                case DifficultLevel.Difficult03:
                    yield return SceneManager.LoadSceneAsync(PerDifficultyTrackScenes[2].ScenePath, LoadSceneMode.Additive);
                    loadedTrack = PerDifficultyTrackScenes[2];
                    if (SetActiveSceneToDifficultScene)
                    {
                        SceneManager.SetActiveScene(SceneManager.GetSceneByName(loadedTrack.SceneName));
                    }
                    break;
                case DifficultLevel.Difficult04:
                    yield return SceneManager.LoadSceneAsync(PerDifficultyTrackScenes[3].ScenePath, LoadSceneMode.Additive);
                    loadedTrack = PerDifficultyTrackScenes[3];
                    if (SetActiveSceneToDifficultScene)
                    {
                        SceneManager.SetActiveScene(SceneManager.GetSceneByName(loadedTrack.SceneName));
                    }
                    break;
                case DifficultLevel.Difficult05:
                    yield return SceneManager.LoadSceneAsync(PerDifficultyTrackScenes[4].ScenePath, LoadSceneMode.Additive);
                    loadedTrack = PerDifficultyTrackScenes[4];
                    if (SetActiveSceneToDifficultScene)
                    {
                        SceneManager.SetActiveScene(SceneManager.GetSceneByName(loadedTrack.SceneName));
                    }
                    break;
            }

            yield return AdditionalDisciplinePreparation();
            
            bool finishedInit = false;
            UnityAction initializationFinished = () => { finishedInit = true; };
            // The listener is attached before BeginInitialization, so a finish raised during that
            // call is still seen.
            BaseGameLogicMode.Instance.OnInitializationFinished.AddListener(initializationFinished);
            BaseGameLogicMode.Instance.BeginInitialization(preparationParams.Players.ToArray());

            // yield return null resumes once per frame even at time scale 0, so this loop polls
            // the flag until initialization ends.
            while (!finishedInit)
            {
                yield return null;
            }

            BaseGameLogicMode.Instance.OnInitializationFinished.RemoveListener(initializationFinished);

            LoadingScreen.FinishLoading(LoadingScreenTag);
            Time.timeScale = 1;
        }

        /// <summary>
        /// Hook for subclasses, run after the scenes are loaded and the active scene is set, and
        /// before game-logic initialization starts; the default does nothing.
        /// </summary>
        protected virtual IEnumerator AdditionalDisciplinePreparation()
        {
            yield break;
        }
    }
}
