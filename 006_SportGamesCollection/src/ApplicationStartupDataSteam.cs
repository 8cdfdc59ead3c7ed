using VALTERO.Steam;

namespace SportGamesCollection
{
    // This class exists to allow to set settings that are platform specific, to ensure you can
    // cleanly swap the platform code.
    public class ApplicationStartupDataSteam : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Passed to the SteamPlatform constructor in ApplicationStartup.
        /// </summary>
        public SteamConfiguration SteamConfiguration;
    }
}
