// Stand-in for UnityEngine.Rendering.SplashScreen (the Unity engine cannot be had here): nothing is
// drawn here, so no splash screen is ever showing and it is always finished.

namespace UnityEngine.Rendering {
    public static class SplashScreen {
        public static bool isFinished {
            get { return true; }
        }
    }
}
