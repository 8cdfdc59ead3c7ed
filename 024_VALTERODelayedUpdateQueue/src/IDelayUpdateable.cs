using UnityEngine;

namespace VALTERO.DelayedUpdateQueue
{
    /// <summary>
    /// Something whose (costly) update is not done at once but queued and run later, once per
    /// frame, by UpdateQueue.
    /// </summary>
    public interface IDelayUpdateable
    {
        /// <summary>
        /// The component behind this updateable; once it is destroyed its queued update is dropped.
        /// </summary>
        MonoBehaviour Behaviour { get; }

        /// <summary>
        /// Higher values run first among the updates queued for the same frame, so what others
        /// build on (roads 1000) is done before what reads it (terrain 500, foliage -1000).
        /// </summary>
        int RelativePriority { get; }

        void DelayUpdate();
    }
}
