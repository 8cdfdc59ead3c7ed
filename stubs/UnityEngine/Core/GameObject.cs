// Stand-in for UnityEngine's GameObject and SendMessageOptions (the Unity engine cannot be had
// here): a game object holds its Transform and components, its own active flag and the one it has
// in the hierarchy, tag, layer and scene. AddComponent and SetActive send Awake, OnEnable and
// OnDisable as Unity does (through CoreLoop); Find looks through the loaded scenes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public enum SendMessageOptions {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_ActiveInHierarchy;
        internal CoreScenes.SceneData m_Scene;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) : this(name, (Type[])null) {
        }

        public GameObject(string name, params Type[] components) : this(name, typeof(Transform), true) {
            CoreScenes.AddNewRoot(this);
            m_ActiveInHierarchy = true;
            if (components != null) {
                foreach (Type type in components) {
                    if (type != null) {
                        AddComponent(type);
                    }
                }
            }
        }

        // A bare game object for Instantiate: a transform of the given type, in no scene yet, no
        // messages sent.
        private GameObject(string name, Type transformType, bool bare) {
            this.name = name;
            Transform transform = (Transform)CoreLoop.Construct(transformType);
            transform.m_GameObject = this;
            m_Transform = transform;
            m_Components.Add(transform);
        }

        internal static GameObject CreateBare(string name, Type transformType) {
            return new GameObject(name, transformType, true);
        }

        public GameObject gameObject {
            get { return this; }
        }

        public Transform transform {
            get {
                ThrowIfDestroyed(this, "GameObject");
                return m_Transform;
            }
        }

        /// <summary>
        /// The stored flag is returned even after the object is destroyed, unlike Unity, which
        /// throws MissingReferenceException for a destroyed game object.
        /// </summary>
        public bool activeSelf {
            get { return m_ActiveSelf; }
        }

        /// <summary>
        /// A destroyed object reads as false here instead of throwing as Unity does.
        /// </summary>
        public bool activeInHierarchy {
            get { return m_ActiveInHierarchy && !m_Destroyed; }
        }

        public void SetActive(bool value) {
            ThrowIfDestroyed(this, "GameObject");
            if (m_ActiveSelf == value) {
                return;
            }
            m_ActiveSelf = value;
            CoreLoop.RefreshActivation(this);
        }

        public bool isStatic { get; set; }

        public string tag {
            get { return m_Tag; }
            // Any name is accepted here and null or empty becomes Untagged, while Unity throws a
            // UnityException for a tag not defined in the Tag Manager.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag) {
            // This is a plain string compare, so an undefined tag simply gives false here, where
            // Unity reports that the tag is not defined.
            return m_Tag == tag;
        }

        public int layer {
            get { return m_Layer; }
            set {
                if (value < 0 || value > 31) {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                m_Layer = value;
            }
        }

        public Scene scene {
            get {
                GameObject root = this;
                while (!ReferenceEquals(root.m_Transform.m_Parent, null)) {
                    root = root.m_Transform.m_Parent.m_GameObject;
                }
                return root.m_Scene == null ? new Scene() : root.m_Scene.AsScene();
            }
        }

        // ------------------------------------------------------------------ components

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType) {
            ThrowIfDestroyed(this, "GameObject");
            if (componentType == null) {
                throw new ArgumentNullException("componentType");
            }
            if (!typeof(Component).IsAssignableFrom(componentType)) {
                throw new ArgumentException("AddComponent asking for invalid type: " + componentType.FullName);
            }
            if (componentType.IsAbstract || componentType.IsInterface || componentType.ContainsGenericParameters) {
                Debug.LogWarning("GameObject.AddComponent: cannot add a component of type " + componentType.Name + " because it is abstract or generic.", this);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                if (componentType.IsInstanceOfType(m_Transform)) {
                    Debug.LogWarning("GameObject '" + name + "' already has a " + componentType.Name + ".", this);
                    return null;
                }
                return CoreLoop.ReplaceTransform(this, componentType);
            }
            Type disallowing = FindDisallowMultiple(componentType);
            if (disallowing != null) {
                foreach (Component existing in m_Components) {
                    if (!existing.m_Destroyed && disallowing.IsInstanceOfType(existing)) {
                        Debug.LogWarning("The component " + componentType.Name + " can't be added because " + name + " already contains the same component.", this);
                        return null;
                    }
                }
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                AddRequired(require.m_Type0);
                AddRequired(require.m_Type1);
                AddRequired(require.m_Type2);
            }
            Component component = (Component)CoreLoop.Construct(componentType);
            component.m_GameObject = this;
            m_Components.Add(component);
            CoreLoop.OnComponentAdded(component);
            return component;
        }

        private void AddRequired(Type required) {
            if (required == null || GetComponent(required) != null) {
                return;
            }
            AddComponent(required);
        }

        private static Type FindDisallowMultiple(Type type) {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                if (t.IsDefined(typeof(DisallowMultipleComponent), false)) {
                    return t;
                }
            }
            return null;
        }

        public T GetComponent<T>() {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type) {
            ThrowIfDestroyed(this, "GameObject");
            foreach (Component component in m_Components) {
                if (!component.m_Destroyed && type.IsInstanceOfType(component)) {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() {
            List<T> results = new List<T>();
            GetComponents(results);
            return results.ToArray();
        }

        public void GetComponents<T>(List<T> results) {
            // There is no destroyed check here, unlike the other lookups and unlike Unity, which
            // throws MissingReferenceException on a destroyed game object.
            results.Clear();
            CollectOwn(typeof(T), results);
        }

        public T GetComponentInChildren<T>() {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive) {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive) {
            ThrowIfDestroyed(this, "GameObject");
            return FindInChildren(this, type, includeInactive);
        }

        private static Component FindInChildren(GameObject go, Type type, bool includeInactive) {
            if (!includeInactive && !go.m_ActiveInHierarchy) {
                return null;
            }
            foreach (Component component in go.m_Components) {
                if (!component.m_Destroyed && type.IsInstanceOfType(component)) {
                    return component;
                }
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++) {
                Component found = FindInChildren(children[i].m_GameObject, type, includeInactive);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            List<T> results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
            ThrowIfDestroyed(this, "GameObject");
            results.Clear();
            CollectInChildren(this, typeof(T), includeInactive, results);
        }

        private static void CollectInChildren<T>(GameObject go, Type type, bool includeInactive, List<T> results) {
            if (!includeInactive && !go.m_ActiveInHierarchy) {
                return;
            }
            go.CollectOwn(type, results);
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++) {
                CollectInChildren(children[i].m_GameObject, type, includeInactive, results);
            }
        }

        private void CollectOwn<T>(Type type, List<T> results) {
            foreach (Component component in m_Components) {
                if (!component.m_Destroyed && type.IsInstanceOfType(component)) {
                    results.Add((T)(object)component);
                }
            }
        }

        public T GetComponentInParent<T>() {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive) {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type, bool includeInactive) {
            ThrowIfDestroyed(this, "GameObject");
            for (GameObject go = this; go != null; go = ParentOf(go)) {
                if (!includeInactive && !go.m_ActiveInHierarchy) {
                    continue;
                }
                foreach (Component component in go.m_Components) {
                    if (!component.m_Destroyed && type.IsInstanceOfType(component)) {
                        return component;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive) {
            List<T> results = new List<T>();
            GetComponentsInParent(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) {
            ThrowIfDestroyed(this, "GameObject");
            results.Clear();
            for (GameObject go = this; go != null; go = ParentOf(go)) {
                if (!includeInactive && !go.m_ActiveInHierarchy) {
                    continue;
                }
                go.CollectOwn(typeof(T), results);
            }
        }

        private static GameObject ParentOf(GameObject go) {
            Transform parent = go.m_Transform.m_Parent;
            return ReferenceEquals(parent, null) ? null : parent.m_GameObject;
        }

        // ------------------------------------------------------------------ messages

        public void SendMessage(string methodName) {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value) {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            bool received = Deliver(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
            }
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
            bool received = Broadcast(this, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!", this);
            }
        }

        private static bool Broadcast(GameObject go, string methodName, object parameter) {
            bool received = Deliver(go, methodName, parameter);
            Transform[] children = go.m_Transform.m_Children.ToArray();
            foreach (Transform child in children) {
                received |= Broadcast(child.m_GameObject, methodName, parameter);
            }
            return received;
        }

        // Calls the method on every MonoBehaviour of an active object, as Unity's messages do:
        // by name, on any access level, with no parameter or with the one value given.
        private static bool Deliver(GameObject go, string methodName, object value) {
            ThrowIfDestroyed(go, "GameObject");
            if (!go.m_ActiveInHierarchy) {
                return false;
            }
            bool received = false;
            foreach (Component component in go.m_Components.ToArray()) {
                if (component.m_Destroyed || !(component is MonoBehaviour)) {
                    continue;
                }
                MethodInfo method = MessageTable.FindMessage(component.GetType(), methodName, value);
                if (method == null) {
                    continue;
                }
                received = true;
                object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
                CoreLoop.CallMessage(component, method, args);
            }
            return received;
        }

        // ------------------------------------------------------------------ finding

        public static GameObject Find(string name) {
            return CoreScenes.FindGameObject(name);
        }
    }
}
