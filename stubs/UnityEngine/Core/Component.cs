// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (the Unity engine cannot be
// had here): a component belongs to one game object and forwards GetComponent*, tag and
// SendMessage to it; a behaviour can be enabled and disabled (OnEnable/OnDisable follow, through
// CoreLoop); a MonoBehaviour runs coroutines, which CoreLoop resumes frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject m_GameObject;

        public GameObject gameObject {
            get {
                ThrowIfDestroyed(this, GetType().Name);
                return m_GameObject;
            }
        }

        public Transform transform {
            get {
                ThrowIfDestroyed(this, GetType().Name);
                return ReferenceEquals(m_GameObject, null) ? null : m_GameObject.m_Transform;
            }
        }

        internal override string GetNameInternal() {
            return ReferenceEquals(m_GameObject, null) ? base.GetNameInternal() : m_GameObject.name;
        }

        internal override void SetNameInternal(string value) {
            if (ReferenceEquals(m_GameObject, null)) {
                base.SetNameInternal(value);
            } else {
                m_GameObject.name = value;
            }
        }

        public bool CompareTag(string tag) {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type) {
            return gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>() {
            return gameObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results) {
            gameObject.GetComponents(results);
        }

        public T[] GetComponentsInChildren<T>() {
            return gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>() {
            return gameObject.GetComponentInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive) {
            return gameObject.GetComponentsInParent<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value) {
            gameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options) {
            gameObject.SendMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
            gameObject.BroadcastMessage(methodName, parameter, options);
        }
    }

    public class Behaviour : Component {
        internal bool m_Enabled = true;
        // Where the behaviour is in its life: Awake sent, OnEnable sent (and no OnDisable since),
        // Start sent, Start waiting in the queue.
        internal bool m_Awoken;
        internal bool m_EnableSent;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal long m_Sequence;
        internal MessageTable m_Messages;

        public bool enabled {
            get { return m_Enabled; }
            set {
                if (m_Enabled == value) {
                    return;
                }
                m_Enabled = value;
                CoreLoop.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled {
            get { return !m_Destroyed && m_Enabled && !ReferenceEquals(m_GameObject, null) && m_GameObject.m_ActiveInHierarchy && m_EnableSent; }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) {
                throw new NullReferenceException("routine is null");
            }
            return StartCoroutineChecked(routine, null);
        }

        private Coroutine StartCoroutineChecked(IEnumerator routine, string methodName) {
            ThrowIfDestroyed(this, GetType().Name);
            if (ReferenceEquals(m_GameObject, null) || !m_GameObject.m_ActiveInHierarchy) {
                string objectName = ReferenceEquals(m_GameObject, null) ? name : m_GameObject.name;
                Debug.LogError("Coroutine couldn't be started because the the game object '" + objectName + "' is inactive!", this);
                return null;
            }
            return CoreLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine == null) {
                return;
            }
            CoreLoop.StopCoroutine(routine);
        }

        public void StopAllCoroutines() {
            CoreLoop.StopAllCoroutines(this);
        }
    }
}
