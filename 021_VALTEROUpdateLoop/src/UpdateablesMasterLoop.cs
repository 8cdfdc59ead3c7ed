/*
 * Dispatches per-frame and fixed-step callbacks from one persistent Unity component to every
 * object in two static sets. Callers register by adding themselves to VariableFrameUpdateables or
 * FixedFrameUpdateables. Update and FixedUpdate copy the matching set into a reusable array, then
 * call each entry and log any exception, so one failing entry does not stop the rest.
 */
using System.Collections.Generic;
using UnityEngine;
using VALTERO.Tweaking;
using System;

namespace VALTERO.UpdateLoop
{
    public class UpdateablesMasterLoop : MonoBehaviour
    {
        /// <summary>
        /// Runs once at startup; the null check skips creation when an instance already exists, and
        /// DontDestroyOnLoad keeps it through scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod()]
        static void CreateUpdateablesMasterLoop()
        {
            if (Instance == null)
            {
                var goml = new GameObject("$UpdateablesMasterLoop");
                goml.AddComponent<UpdateablesMasterLoop>();
                GameObject.DontDestroyOnLoad(goml);
            }
        }

        public static UpdateablesMasterLoop Instance { get; private set; }
        public static ICollection<IVariableFrameUpdateable> VariableFrameUpdateables { get; private set;}
        public static ICollection<IFixedFrameUpdateable> FixedFrameUpdateables { get; private set;}


        /// <summary>
        /// Scratch buffers holding a snapshot of each set, so callbacks can add or remove
        /// registrations mid-pass without breaking the loop.
        /// </summary>
        private IVariableFrameUpdateable[] tempVariableFrameUpdateables = new IVariableFrameUpdateable[32];
        private IFixedFrameUpdateable[] tempFixedFrameUpdateables = new IFixedFrameUpdateable[32];

		[TweakableItemBoolean("Game.UpdateablesMasterLoop.Profiler Sample per Update", DefaultBooleanNames.EnabledDisabled)]
		public static bool EnableProfilerInstrumentation;

        public UpdateablesMasterLoop()
        {
            // NOP
        }


		static UpdateablesMasterLoop()
		{
            // HashSets make a repeated registration a no-op, so an object is called at most once
            // per pass.
            VariableFrameUpdateables = new HashSet<IVariableFrameUpdateable>();
            FixedFrameUpdateables = new HashSet<IFixedFrameUpdateable>();
		}


        void Awake()
        {
            // A second component destroys only itself and leaves the existing Instance in charge.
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

        void Update() 
        {
            // Grows to twice the count, e.g. 40 entries against 32 slots gives 80, leaving room
            // for later growth without another resize.
            if (VariableFrameUpdateables.Count > tempVariableFrameUpdateables.Length)
            {
                Array.Resize(ref tempVariableFrameUpdateables, VariableFrameUpdateables.Count * 2);
            }

            // The count is read before the copy, so objects added during this pass are first
            // called next frame, while objects removed mid-pass still run this frame.
            int variableFrameUpdatesCount = VariableFrameUpdateables.Count;
            VariableFrameUpdateables.CopyTo(tempVariableFrameUpdateables, 0);

            for (int i = 0; i < variableFrameUpdatesCount; i++)
            {
                // Skips a null entry, which a HashSet can hold once.
                if (tempVariableFrameUpdateables[i] != null)
                {
					if (EnableProfilerInstrumentation)
					{
						try
						{
							tempVariableFrameUpdateables[i].VariableFrameUpdate();
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
						finally
						{
						}
					}
					else
					{
						try
						{
							tempVariableFrameUpdateables[i].VariableFrameUpdate();
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
					}
				}
                // Clearing each slot stops the buffer from keeping unregistered objects
                // referenced.
                tempVariableFrameUpdateables[i] = null;
            }
        }

        void FixedUpdate()
        {
            // Same snapshot-and-dispatch scheme as Update, run on each fixed step.
            if (FixedFrameUpdateables.Count > tempFixedFrameUpdateables.Length)
            {
                Array.Resize(ref tempFixedFrameUpdateables, FixedFrameUpdateables.Count * 2);
            }

            int FixedFrameUpdatesCount = FixedFrameUpdateables.Count;
            FixedFrameUpdateables.CopyTo(tempFixedFrameUpdateables, 0);

            for (int i = 0; i < FixedFrameUpdatesCount; i++)
            {
                if (tempFixedFrameUpdateables[i] != null)
                {
					if (EnableProfilerInstrumentation)
					{
						try
						{
							tempFixedFrameUpdateables[i].FixedFrameUpdate();
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
						finally
						{
						}
					}
					else
					{
						try
						{
							tempFixedFrameUpdateables[i].FixedFrameUpdate();
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
					}
				}
                tempFixedFrameUpdateables[i] = null;
            }
        }
    }
}
