using UnityEngine;

namespace VALTERO.Platform
{
    /// <summary>
    /// The platform the game runs on (a store or console service): started once at boot, then asked
    /// for the signed-in user's name.
    /// </summary>
    public interface IPlatform
    {
        /// <summary>
        /// Starts the platform; the caller yields on the result until it is done. A null result
        /// means initialization finished synchronously.
        /// </summary>
        YieldInstruction Initialize ();

        /// <summary>
        /// The name of the signed-in user.
        /// </summary>
        string UserName { get; }
    }
}
