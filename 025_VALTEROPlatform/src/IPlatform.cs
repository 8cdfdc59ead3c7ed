using UnityEngine;

namespace VALTERO.Platform
{
    /// <summary>
    /// The platform the game runs on (a store or console service), started once at boot.
    /// </summary>
    public interface IPlatform
    {
        /// <summary>
        /// Starts the platform; the caller yields on the result until it is done. A null result
        /// means initialization finished synchronously.
        /// </summary>
        YieldInstruction Initialize ();
    }
}
