/*
 * An abstract MonoBehaviour that reports whether an ice-track vehicle has crashed.
 */
using UnityEngine;

namespace SportGamesCollection.GameLogic.IceTrackCommon
{
    public abstract class IceTrackDrivableVehicleBase : MonoBehaviour
    {
        public abstract bool DidCrash { get; protected set; }
    }
}
