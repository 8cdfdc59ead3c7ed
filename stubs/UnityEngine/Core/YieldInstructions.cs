// Stand-in for UnityEngine's YieldInstruction, Coroutine, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, WaitUntil and
// AsyncOperation (the Unity engine cannot be had here): what a coroutine can yield. CoreLoop reads
// them and resumes the coroutine when they say, frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction {
    }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        // The coroutine that yielded this one's enumerator and waits for it; null for one started
        // by StartCoroutine.
        internal Coroutine m_Parent;
        // The nested enumerator this one runs now.
        internal Coroutine m_Child;
        // Coroutines that yielded this Coroutine object and wait for it to end.
        internal List<Coroutine> m_Waiters;
        internal bool m_Done;
        internal bool m_Running;
        // What it waits for after its last yield.
        internal CoreLoop.WaitKind m_Wait;
        internal int m_WaitFrame;
        internal double m_WaitUntil;
        internal AsyncOperation m_WaitOperation;

        internal Coroutine() {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction {
    }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }

        public object Current {
            get { return null; }
        }

        public bool MoveNext() {
            return keepWaiting;
        }

        public virtual void Reset() {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time) {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting {
            get {
                if (m_WaitUntilTime < 0f) {
                    m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) {
                    // Ready to be yielded again.
                    Reset();
                }
                return wait;
            }
        }

        public override void Reset() {
            m_WaitUntilTime = -1f;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) {
            m_Predicate = predicate;
        }

        public override bool keepWaiting {
            get { return !m_Predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction {
        internal bool m_IsDone;
        internal float m_Progress;
        private bool m_AllowSceneActivation = true;
        private Action<AsyncOperation> m_Completed;
        // Called once a frame by CoreLoop until it returns true (the work is done).
        internal Func<AsyncOperation, bool> m_Step;

        public bool isDone {
            get { return m_IsDone; }
        }

        public float progress {
            get { return m_Progress; }
        }

        public bool allowSceneActivation {
            get { return m_AllowSceneActivation; }
            set { m_AllowSceneActivation = value; }
        }

        internal void Complete() {
            if (m_IsDone) {
                return;
            }
            m_IsDone = true;
            m_Progress = 1f;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            if (handlers != null) {
                try {
                    handlers(this);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}
