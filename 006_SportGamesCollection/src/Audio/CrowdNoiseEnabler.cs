using UnityEngine;

namespace SportGamesCollection.Audio
{
    /// <summary>
    /// This enables the live-event (ie. crowd noise) whenever this object is active. It's usually used on a spectator,
    /// but could be helpful to enable a crowd for other situations.
    /// </summary>
    public class CrowdNoiseEnabler : MonoBehaviour
    {
        private void OnEnable()
        {
            // Requires a CrowdNoise in the scene, because Instance is null otherwise. Two enablers
            // share a single flag, so disabling either one silences the crowd.
            CrowdNoise.Instance.EnableCrowd = true;
        }

        private void OnDisable()
        {
            CrowdNoise.Instance.EnableCrowd = false;
        }
    }
}
