/*
 * Waits for Unity's splash screen to finish and one more frame, then shows the loading screen
 * under the "Boot" key while the configured first scene loads. It hides the loading screen a few
 * frames after that scene is in.
 */
using System.Collections;
using SportGamesCollection.UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using VALTERO.Tools;

namespace SportGamesCollection
{
    public class ApplicationBoot : MonoBehaviour
    {
        public LightweightSerializableSceneReference FirstApplicationScene;

        private IEnumerator Start()
        {
            while (!SplashScreen.isFinished)
                yield return null;
            yield return null;

            LoadingScreen.BeginLoading("Boot");
            yield return new WaitForSeconds(1f);

            // The scene is added additively, so this object and its scene stay loaded next to the
            // new one.
            yield return SceneManager.LoadSceneAsync(FirstApplicationScene.ScenePath, LoadSceneMode.Additive);

            yield return null;
            // Give one more frame to the splash screen to make sure the any objects can be initialized.
            yield return null;
            yield return null;
            yield return null;

            LoadingScreen.FinishLoading("Boot");
        }
    }
}
