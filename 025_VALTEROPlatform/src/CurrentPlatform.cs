namespace VALTERO.Platform
{
    /// <summary>
    /// Holds the platform the game runs on; the startup sets it before initializing it, and the
    /// parts that need a platform service read it from here.
    /// </summary>
    public static class CurrentPlatform
    {
        public static IPlatform Instance;
    }
}
