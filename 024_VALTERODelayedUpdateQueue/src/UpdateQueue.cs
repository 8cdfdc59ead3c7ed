using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VALTERO.DelayedUpdateQueue
{
    /// <summary>
    /// Collects the updateables that asked for an update and runs them at the end of the frame
    /// (LateUpdate), highest RelativePriority first, each once however often it was queued.
    /// </summary>
    public class UpdateQueue : MonoBehaviour
    {
        [RuntimeInitializeOnLoadMethod()]
        static void CreateUpdateQueue()
        {
            if (Instance == null)
            {
                var goq = new GameObject("$DelayedUpdateQueue");
                goq.AddComponent<UpdateQueue>();
                GameObject.DontDestroyOnLoad(goq);
            }
        }

        public static UpdateQueue Instance { get; private set; }

        /// <summary>
        /// In the order they were queued; kept static so that objects enabled before the queue's
        /// object exists are not lost.
        /// </summary>
        private static readonly List<IDelayUpdateable> queued = new List<IDelayUpdateable>();

        /// <summary>
        /// Queues an update for the end of this frame; an updateable already waiting is not added
        /// again.
        /// </summary>
        public static void Enqueue(IDelayUpdateable updateable)
        {
            if (!queued.Contains(updateable))
            {
                queued.Add(updateable);
            }
        }

        void Awake()
        {
            if (Instance != null)
            {
                GameObject.DestroyImmediate(this);
                return;
            }

            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        void LateUpdate()
        {
            if (queued.Count == 0)
            {
                return;
            }

            // The batch is taken out first: what is queued while it runs waits for the next frame.
            var batch = queued.ToArray();
            queued.Clear();
            // OrderByDescending is stable, so equal priorities keep the order they were queued in.
            foreach (var updateable in batch.OrderByDescending(x => x.RelativePriority))
            {
                // Unity's == reports a destroyed component as null.
                if (updateable.Behaviour == null)
                {
                    continue;
                }
                try
                {
                    updateable.DelayUpdate();
                }
                catch (Exception ex)
                {
                    // One failing update must not keep the others from running.
                    Debug.LogException(ex, updateable.Behaviour);
                }
            }
        }
    }
}
