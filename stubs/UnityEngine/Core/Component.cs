// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (the Unity engine cannot be
// had here): a component belongs to one game object and forwards GetComponent*, tag and
// SendMessage to it; a behaviour can be enabled and disabled (OnEnable/OnDisable follow, through
// CoreLoop); a MonoBehaviour runs coroutines, which CoreLoop resumes frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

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

        public string tag {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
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

        public Component GetComponent(string type) {
            return gameObject.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component) {
            return gameObject.TryGetComponent(out component);
        }

        public bool TryGetComponent(Type type, out Component component) {
            return gameObject.TryGetComponent(type, out component);
        }

        public T[] GetComponents<T>() {
            return gameObject.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results) {
            gameObject.GetComponents(results);
        }

        public Component[] GetComponents(Type type) {
            return gameObject.GetComponents(type);
        }

        public T GetComponentInChildren<T>() {
            return gameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive) {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type) {
            return gameObject.GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive) {
            return gameObject.GetComponentInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>() {
            return gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(List<T> results) {
            gameObject.GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
            gameObject.GetComponentsInChildren(includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type) {
            return gameObject.GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            return gameObject.GetComponentsInChildren(type, includeInactive);
        }

        public T GetComponentInParent<T>() {
            return gameObject.GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive) {
            return gameObject.GetComponentInParent<T>(includeInactive);
        }

        public Component GetComponentInParent(Type type) {
            return gameObject.GetComponentInParent(type, false);
        }

        public T[] GetComponentsInParent<T>() {
            return gameObject.GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive) {
            return gameObject.GetComponentsInParent<T>(includeInactive);
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) {
            gameObject.GetComponentsInParent(includeInactive, results);
        }

        public Component[] GetComponentsInParent(Type type) {
            return gameObject.GetComponentsInParent(type, false);
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive) {
            return gameObject.GetComponentsInParent(type, includeInactive);
        }

        public void SendMessage(string methodName) {
            gameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value) {
            gameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options) {
            gameObject.SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            gameObject.SendMessage(methodName, value, options);
        }

        public void SendMessageUpwards(string methodName) {
            gameObject.SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, object value) {
            gameObject.SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) {
            gameObject.SendMessageUpwards(methodName, null, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) {
            gameObject.SendMessageUpwards(methodName, value, options);
        }

        public void BroadcastMessage(string methodName) {
            gameObject.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter) {
            gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) {
            gameObject.BroadcastMessage(methodName, null, options);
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

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) {
                throw new NullReferenceException("routine is null");
            }
            return StartCoroutineChecked(routine, null);
        }

        public Coroutine StartCoroutine(string methodName) {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value) {
            if (string.IsNullOrEmpty(methodName)) {
                throw new NullReferenceException("methodName is null or empty");
            }
            MethodInfo method = MessageTable.FindMessage(GetType(), methodName, value);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType)) {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
                return null;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
            IEnumerator routine = (IEnumerator)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            return StartCoroutineChecked(routine, methodName);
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

        public void StopCoroutine(IEnumerator routine) {
            if (routine == null) {
                return;
            }
            foreach (Coroutine coroutine in m_Coroutines.ToArray()) {
                if (coroutine.m_Parent == null && ReferenceEquals(coroutine.m_Routine, routine)) {
                    CoreLoop.StopCoroutine(coroutine);
                }
            }
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine == null) {
                return;
            }
            CoreLoop.StopCoroutine(routine);
        }

        public void StopCoroutine(string methodName) {
            foreach (Coroutine coroutine in m_Coroutines.ToArray()) {
                if (coroutine.m_Parent == null && coroutine.m_MethodName == methodName) {
                    CoreLoop.StopCoroutine(coroutine);
                }
            }
        }

        public void StopAllCoroutines() {
            CoreLoop.StopAllCoroutines(this);
        }

        public static void print(object message) {
            Debug.Log(message);
        }
    }
}
