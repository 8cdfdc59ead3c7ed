using UnityEngine;
using Cinemachine;

namespace SportGamesCollection.Camera
{
    // Some cameras require particular update methods, like for example align in first person, whereas others may depend
    // on the update method as well. To make sure that all cameras play along, this will enforce the update method
    // temporarily until the monobehaviour gets destroyed.
    public class EnforceCinemachineUpdateMethod : MonoBehaviour
    {
        public CinemachineBrain.UpdateMethod UpdateMethodToEnforce;

        // The update method of the cinemachine needs to match the one of the normal camera, otherwise you get some
        // shaking.
        private CinemachineBrain.UpdateMethod previousUpdateMethod;
        private void OnEnable()
        {
            // Make sure that all splitscreen cameras, and the homescreen camera follow the same pattern.
            var splitscreenCameraManager = FindObjectOfType<SplitscreenCameraManager>();
            if (splitscreenCameraManager != null)
            {
                // Only the default camera's method is remembered, and every camera gets that value
                // back on disable.
                previousUpdateMethod = splitscreenCameraManager.DefaultCamera.GetComponent<CinemachineBrain>().m_UpdateMethod;
                EnforceUpdateMethodOn(splitscreenCameraManager.DefaultCamera);
                foreach (var c in splitscreenCameraManager.Cameras)
                {
                    EnforceUpdateMethodOn(c);
                }
            }
        }

        private void EnforceUpdateMethodOn(UnityEngine.Camera c)
        {
            c.GetComponent<CinemachineBrain>().m_UpdateMethod = UpdateMethodToEnforce;
        }
        
        private void ResetUpdateMethodOn(UnityEngine.Camera c)
        {
            c.GetComponent<CinemachineBrain>().m_UpdateMethod = previousUpdateMethod;
        }

        /// <summary>
        /// Restores the setting only if a manager can still be found at that point.
        /// </summary>
        private void OnDisable()
        {
            var splitscreenCameraManager = FindObjectOfType<SplitscreenCameraManager>();
            if (splitscreenCameraManager != null)
            {
                ResetUpdateMethodOn(splitscreenCameraManager.DefaultCamera);
                foreach (var c in splitscreenCameraManager.Cameras)
                {
                    ResetUpdateMethodOn(c);
                }
            }
        }
    }
}
