// Stand-in for UnityEngine's Object, HideFlags, UnityException and MissingReferenceException (the
// Unity engine cannot be had here): every engine object has a name, hide flags and an instance id;
// Destroy is carried out at the end of the frame (DestroyImmediate at once), after which the object
// compares equal to null and converts to false, as Unity's objects do. Instantiate makes a deep copy
// of a GameObject hierarchy with its components and their serialized fields (see ObjectCloner.cs).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine {
    [Flags]
    public enum HideFlags {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class UnityException : Exception {
        public UnityException() : base("A Unity Runtime error occurred!") {
        }

        public UnityException(string message) : base(message) {
        }
    }

    public class MissingReferenceException : Exception {
        public MissingReferenceException() {
        }

        public MissingReferenceException(string message) : base(message) {
        }
    }

    public class Object {
        private static int s_NextInstanceId;

        private int m_InstanceID;
        private string m_Name = string.Empty;
        internal bool m_Destroyed;
        // Set by Destroy while the object waits for the end of the frame.
        internal bool m_DestroyPending;
        // Set while OnDisable/OnDestroy are being sent, so a second destroy does not send them again.
        internal bool m_Dying;

        public Object() {
            // Objects made while the game runs get negative ids in Unity; so do these.
            m_InstanceID = Interlocked.Decrement(ref s_NextInstanceId);
        }

        // A member-wise copy with its own id, alive: Instantiate's copy of an asset.
        internal Object MemberwiseCopy() {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = Interlocked.Decrement(ref s_NextInstanceId);
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            copy.m_Dying = false;
            return copy;
        }

        public string name {
            get { return GetNameInternal(); }
            set { SetNameInternal(value); }
        }

        internal virtual string GetNameInternal() {
            return m_Name;
        }

        internal virtual void SetNameInternal(string value) {
            m_Name = value ?? string.Empty;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() {
            return m_InstanceID;
        }

        public override int GetHashCode() {
            return m_InstanceID;
        }

        public override bool Equals(object other) {
            Object otherObject = other as Object;
            if (!ReferenceEquals(other, null) && ReferenceEquals(otherObject, null)) {
                return false;
            }
            return CompareBaseObjects(this, otherObject);
        }

        public override string ToString() {
            if (m_Destroyed) {
                return "null";
            }
            return name + " (" + GetType().FullName + ")";
        }

        private static bool CompareBaseObjects(Object lhs, Object rhs) {
            bool lhsNull = ReferenceEquals(lhs, null) || lhs.m_Destroyed;
            bool rhsNull = ReferenceEquals(rhs, null) || rhs.m_Destroyed;
            if (lhsNull && rhsNull) {
                return true;
            }
            if (lhsNull || rhsNull) {
                return false;
            }
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y) {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists) {
            return !CompareBaseObjects(exists, null);
        }

        // ------------------------------------------------------------------ destruction

        public static void Destroy(Object obj) {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) {
                return;
            }
            if (obj is Transform) {
                Debug.LogError("Destroying the transform component is not permitted. Instead destroy the game object.", obj);
                return;
            }
            if (t > 0f) {
                CoreLoop.ScheduleDestroy(obj, Time.timeAsDouble + t);
                return;
            }
            if (obj.m_DestroyPending) {
                return;
            }
            obj.m_DestroyPending = true;
            CoreLoop.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj) {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) {
                return;
            }
            if (obj is Transform) {
                Debug.LogError("Destroying the transform component is not permitted. Instead destroy the game object.", obj);
                return;
            }
            // allowDestroyingAssets is ignored in this stub, so every object reaching this point
            // is destroyed at once; Unity instead refuses to destroy an asset unless that flag is
            // true, and logs an error.
            CoreLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
            if (ReferenceEquals(target, null) || target.m_Destroyed) {
                return;
            }
            GameObject go = target as GameObject;
            if (go == null) {
                Component component = target as Component;
                if (!ReferenceEquals(component, null)) {
                    go = component.gameObject;
                }
            }
            if (ReferenceEquals(go, null)) {
                // ScriptableObjects and assets are not in a scene; nothing unloads them here.
                return;
            }
            if (!ReferenceEquals(go.transform.parent, null)) {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.", go);
                return;
            }
            CoreScenes.MoveToDontDestroyOnLoad(go);
        }

        // ------------------------------------------------------------------ instantiation

        public static Object Instantiate(Object original) {
            CheckOriginal(original);
            return ObjectCloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) {
            CheckOriginal(original);
            return ObjectCloner.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            return (T)Instantiate((Object)original, parent, false);
        }

        private static void CheckOriginal(Object original) {
            if (ReferenceEquals(original, null) || original.m_Destroyed) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
        }

        // ------------------------------------------------------------------ finding

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T), false);
        }

        public static Object FindObjectOfType(Type type, bool includeInactive) {
            List<Object> found = CoreScenes.FindObjects(type, includeInactive, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object {
            List<Object> found = CoreScenes.FindObjects(typeof(T), includeInactive, false);
            T[] result = new T[found.Count];
            for (int i = 0; i < result.Length; i++) {
                result[i] = (T)found[i];
            }
            return result;
        }

        public static Object[] FindObjectsOfType(Type type) {
            return FindObjectsOfType(type, false);
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive) {
            List<Object> found = CoreScenes.FindObjects(type, includeInactive, false);
            // Typed as the requested type, so "as GameObject[]" works on the result as in Unity.
            Type elementType = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
            Object[] result = (Object[])Array.CreateInstance(elementType, found.Count);
            for (int i = 0; i < result.Length; i++) {
                result[i] = found[i];
            }
            return result;
        }

        internal static void ThrowIfDestroyed(Object obj, string typeName) {
            if (!ReferenceEquals(obj, null) && obj.m_Destroyed) {
                throw new MissingReferenceException("The object of type '" + typeName + "' has been destroyed but you are still trying to access it.\nYour script should either check if it is null or you should not destroy the object.");
            }
        }
    }
}
