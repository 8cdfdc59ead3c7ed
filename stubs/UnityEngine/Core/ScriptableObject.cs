// Stand-in for UnityEngine's ScriptableObject (the Unity engine cannot be had here): a data object
// outside any scene. CreateInstance sends Awake and OnEnable as Unity does; Destroy sends OnDisable
// and OnDestroy.
using System;

namespace UnityEngine {
    public class ScriptableObject : Object {
        internal bool m_Awoken;
        internal bool m_EnableSent;

        public ScriptableObject() {
        }

        public static ScriptableObject CreateInstance(Type type) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters) {
                Debug.LogError("Instance of " + type.Name + " couldn't be created. The the script class needs to derive from ScriptableObject and be non-abstract and non-generic.");
                return null;
            }
            ScriptableObject instance = CreateBare(type);
            CoreLoop.AwakenScriptableObject(instance);
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject {
            return (T)CreateInstance(typeof(T));
        }

        // Made but not yet awake: for Instantiate and Resources, which fill the fields first.
        internal static ScriptableObject CreateBare(Type type) {
            ScriptableObject instance = (ScriptableObject)CoreLoop.Construct(type);
            CoreScenes.RegisterScriptableObject(instance);
            return instance;
        }
    }
}
