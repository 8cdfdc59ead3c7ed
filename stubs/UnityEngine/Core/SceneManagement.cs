// Stand-in for UnityEngine.SceneManagement's Scene, SceneManager and LoadSceneMode (the Unity
// engine cannot be had here). Scenes are known by path and name; the content of the game's scenes
// is not here, so loading one gives an empty scene that counts as loaded (a host may register
// content for a scene through EngineHost.SetSceneContent). Loads and unloads finish in the frame
// after they are asked for, one scene at a time; unloading destroys the scene's root objects; new
// game objects go to the active scene; objects given to DontDestroyOnLoad live in a scene of their
// own and survive.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode {
        Single = 0,
        Additive = 1
    }

    /// <summary>
    /// Only handle, name, path, isLoaded, IsValid and GetRootGameObjects exist here. Unity's Scene
    /// also has buildIndex, rootCount, isDirty and more.
    /// </summary>
    public struct Scene : IEquatable<Scene> {
        private readonly int m_Handle;

        internal Scene(int handle) {
            m_Handle = handle;
        }

        private CoreScenes.SceneData Data {
            get { return CoreScenes.Get(m_Handle); }
        }

        public int handle {
            get { return m_Handle; }
        }

        public bool IsValid() {
            return Data != null;
        }

        public string name {
            get {
                CoreScenes.SceneData data = Data;
                return data == null ? null : data.name;
            }
        }

        public string path {
            get {
                CoreScenes.SceneData data = Data;
                return data == null ? null : data.path;
            }
        }

        public bool isLoaded {
            get {
                CoreScenes.SceneData data = Data;
                return data != null && data.isLoaded;
            }
        }

        public GameObject[] GetRootGameObjects() {
            List<GameObject> roots = new List<GameObject>();
            GetRootGameObjects(roots);
            return roots.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects) {
            CoreScenes.SceneData data = Data;
            if (data == null) {
                throw new ArgumentException("The scene is invalid.");
            }
            if (!data.isLoaded) {
                throw new ArgumentException("The scene is not loaded.");
            }
            rootGameObjects.Clear();
            foreach (GameObject root in data.roots) {
                if (!root.m_Destroyed) {
                    rootGameObjects.Add(root);
                }
            }
        }

        public static bool operator ==(Scene lhs, Scene rhs) {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs) {
            return lhs.m_Handle != rhs.m_Handle;
        }

        public bool Equals(Scene other) {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object other) {
            return other is Scene && Equals((Scene)other);
        }

        public override int GetHashCode() {
            return m_Handle;
        }
    }

    public class SceneManager {
        // Unity types these events as UnityAction<...>; they are Action<...> here so that this file
        // does not depend on UnityEngine.Events (a lambda subscribes to either).
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount {
            get { return CoreScenes.LoadedScenes.Count; }
        }

        public static bool SetActiveScene(Scene scene) {
            CoreScenes.SceneData data = CoreScenes.Get(scene.handle);
            if (data == null || data.isDontDestroyOnLoad) {
                throw new ArgumentException("SceneManager.SetActiveScene failed; invalid scene");
            }
            if (!data.isLoaded) {
                return false;
            }
            CoreScenes.SetActive(data);
            return true;
        }

        public static Scene GetSceneAt(int index) {
            List<CoreScenes.SceneData> loaded = CoreScenes.LoadedScenes;
            if (index < 0 || index >= loaded.Count) {
                throw new ArgumentException("Index out of range");
            }
            return loaded[index].AsScene();
        }

        public static Scene GetSceneByName(string name) {
            CoreScenes.SceneData data = CoreScenes.FindLoaded(name, true);
            return data == null ? new Scene() : data.AsScene();
        }

        public static Scene GetSceneByPath(string scenePath) {
            CoreScenes.SceneData data = CoreScenes.FindLoaded(scenePath, false);
            return data == null ? new Scene() : data.AsScene();
        }

        /// <summary>
        /// This overload needs a mode, and there is none that takes a build index. Unity's
        /// LoadScene takes a name or a build index and defaults the mode to Single.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            // Like Unity, the load is finished in the next frame.
            CoreScenes.QueueLoad(sceneName, -1, mode, true);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            return CoreScenes.QueueLoad(sceneName, -1, mode, false);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) {
            return CoreScenes.QueueUnload(CoreScenes.Get(scene.handle));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) {
            return CoreScenes.QueueUnload(CoreScenes.FindLoaded(sceneName, true));
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) {
            if (go == null) {
                throw new ArgumentException("The GameObject is null.");
            }
            CoreScenes.SceneData data = CoreScenes.Get(scene.handle);
            if (data == null || data.isDontDestroyOnLoad) {
                throw new ArgumentException("The scene is invalid.");
            }
            if (!ReferenceEquals(go.transform.parent, null)) {
                throw new ArgumentException("Gameobject is not a root in a scene");
            }
            CoreScenes.MoveRoot(go, data);
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) {
            Action<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers != null) {
                try {
                    handlers(scene, mode);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        internal static void RaiseSceneUnloaded(Scene scene) {
            Action<Scene> handlers = sceneUnloaded;
            if (handlers != null) {
                try {
                    handlers(scene);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        internal static void RaiseActiveSceneChanged(Scene previous, Scene next) {
            Action<Scene, Scene> handlers = activeSceneChanged;
            if (handlers != null) {
                try {
                    handlers(previous, next);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine {
    using UnityEngine.SceneManagement;

    // The scenes, their root objects and the ScriptableObjects in play.
    internal static class CoreScenes {
        internal sealed class SceneData {
            internal int handle;
            internal string name;
            internal string path;
            internal int buildIndex;
            internal bool isLoaded;
            internal bool isUnloading;
            internal bool isDontDestroyOnLoad;
            internal readonly List<GameObject> roots = new List<GameObject>();

            internal Scene AsScene() {
                return new Scene(handle);
            }
        }

        internal sealed class SceneOperation : AsyncOperation {
        }

        // The initial scene, the one the player starts with.
        internal const string InitialSceneName = "Main";
        internal const string InitialScenePath = "Assets/Scenes/Main.unity";

        private static readonly Dictionary<int, SceneData> s_ByHandle = new Dictionary<int, SceneData>();
        private static readonly List<SceneData> s_Loaded = new List<SceneData>();
        private static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static readonly Dictionary<string, Action<Scene>> s_Content = new Dictionary<string, Action<Scene>>(StringComparer.OrdinalIgnoreCase);
        private static int s_NextHandle;
        private static SceneData s_Active;
        private static SceneData s_DontDestroy;
        // The scene being loaded: the objects its content makes go there.
        private static SceneData s_Building;

        static CoreScenes() {
            Reset();
        }

        internal static void Reset() {
            s_ByHandle.Clear();
            s_Loaded.Clear();
            s_ScriptableObjects.Clear();
            s_Content.Clear();
            s_Building = null;
            s_DontDestroy = NewScene("DontDestroyOnLoad", string.Empty, -1);
            s_DontDestroy.isLoaded = true;
            s_DontDestroy.isDontDestroyOnLoad = true;
            // The run always starts in a scene named Main with build index 0. In Unity the
            // starting scene is the first one listed in the build settings, whatever its name.
            s_Active = NewScene(InitialSceneName, InitialScenePath, 0);
            s_Active.isLoaded = true;
            s_Loaded.Add(s_Active);
        }

        internal static SceneData NewScene(string name, string path, int buildIndex) {
            SceneData data = new SceneData();
            data.handle = ++s_NextHandle;
            data.name = name;
            data.path = path;
            data.buildIndex = buildIndex;
            s_ByHandle[data.handle] = data;
            return data;
        }

        internal static SceneData Get(int handle) {
            SceneData data;
            return handle != 0 && s_ByHandle.TryGetValue(handle, out data) ? data : null;
        }

        internal static List<SceneData> LoadedScenes {
            get { return s_Loaded; }
        }

        internal static void SetActive(SceneData data) {
            if (ReferenceEquals(data, s_Active)) {
                return;
            }
            Scene previous = s_Active == null ? new Scene() : s_Active.AsScene();
            s_Active = data;
            SceneManager.RaiseActiveSceneChanged(previous, data.AsScene());
        }

        // A scene by name ("Gym"), by path without extension ("Assets/Scenes/Gym") or by path
        // ("Assets/Scenes/Gym.unity"); the first loaded one that matches.
        internal static SceneData FindLoaded(string nameOrPath, bool allowName) {
            if (string.IsNullOrEmpty(nameOrPath)) {
                return null;
            }
            foreach (SceneData data in s_Loaded) {
                if (Matches(data, nameOrPath, allowName)) {
                    return data;
                }
            }
            return null;
        }

        private static bool Matches(SceneData data, string nameOrPath, bool allowName) {
            if (string.Equals(data.path, nameOrPath, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
            if (data.path.EndsWith(".unity", StringComparison.OrdinalIgnoreCase) && string.Equals(data.path.Substring(0, data.path.Length - 6), nameOrPath, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
            return allowName && string.Equals(data.name, nameOrPath, StringComparison.OrdinalIgnoreCase);
        }

        // ------------------------------------------------------------------ objects

        internal static void AddNewRoot(GameObject go) {
            SceneData scene = s_Building ?? s_Active;
            go.m_Scene = scene;
            scene.roots.Add(go);
        }

        internal static SceneData SceneOf(GameObject go) {
            GameObject root = go;
            while (!ReferenceEquals(root.m_Transform.m_Parent, null)) {
                root = root.m_Transform.m_Parent.m_GameObject;
            }
            return root.m_Scene;
        }

        internal static void Reparent(Transform transform, Transform newParent, int index) {
            GameObject go = transform.m_GameObject;
            SceneData oldScene = SceneOf(go);
            if (!ReferenceEquals(transform.m_Parent, null)) {
                transform.m_Parent.m_Children.Remove(transform);
            } else if (go.m_Scene != null) {
                go.m_Scene.roots.Remove(go);
            }
            transform.m_Parent = newParent;
            if (!ReferenceEquals(newParent, null)) {
                go.m_Scene = null;
                List<Transform> siblings = newParent.m_Children;
                siblings.Insert(index < 0 || index > siblings.Count ? siblings.Count : index, transform);
            } else {
                SceneData scene = oldScene != null && s_ByHandle.ContainsKey(oldScene.handle) ? oldScene : s_Active;
                go.m_Scene = scene;
                scene.roots.Add(go);
            }
        }

        // Takes the object out of its parent or scene: the last step of its destruction.
        internal static void Detach(GameObject go) {
            Transform transform = go.m_Transform;
            if (!ReferenceEquals(transform.m_Parent, null)) {
                transform.m_Parent.m_Children.Remove(transform);
            } else if (go.m_Scene != null) {
                go.m_Scene.roots.Remove(go);
            }
        }

        // Places a new copy made by Instantiate: under the parent, or as a root of the active scene.
        internal static void Attach(GameObject go, Transform parent) {
            if (!ReferenceEquals(parent, null)) {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
                go.m_Scene = null;
            } else {
                AddNewRoot(go);
            }
        }

        internal static void MoveRoot(GameObject go, SceneData scene) {
            if (ReferenceEquals(go.m_Scene, scene)) {
                return;
            }
            if (go.m_Scene != null) {
                go.m_Scene.roots.Remove(go);
            }
            go.m_Scene = scene;
            scene.roots.Add(go);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject go) {
            MoveRoot(go, s_DontDestroy);
        }

        // Every scene's root objects, the DontDestroyOnLoad ones last.
        internal static List<GameObject> AllRoots() {
            List<GameObject> roots = new List<GameObject>();
            foreach (SceneData scene in s_Loaded) {
                roots.AddRange(scene.roots);
            }
            if (s_Building != null && !s_Loaded.Contains(s_Building)) {
                roots.AddRange(s_Building.roots);
            }
            roots.AddRange(s_DontDestroy.roots);
            roots.RemoveAll(go => go.m_Destroyed);
            return roots;
        }

        internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive) {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject root in AllRoots()) {
                Collect(root, includeInactive, result);
            }
            return result;
        }

        private static void Collect(GameObject go, bool includeInactive, List<GameObject> result) {
            if (go.m_Destroyed || (!includeInactive && !go.m_ActiveInHierarchy)) {
                return;
            }
            result.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) {
                Collect(child.m_GameObject, includeInactive, result);
            }
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly) {
            List<Object> found = new List<Object>();
            if (type == null) {
                throw new ArgumentNullException("type");
            }
            foreach (GameObject go in AllGameObjects(includeInactive)) {
                if (type.IsInstanceOfType(go)) {
                    found.Add(go);
                    if (firstOnly) {
                        return found;
                    }
                }
                foreach (Component component in go.m_Components) {
                    if (!component.m_Destroyed && type.IsInstanceOfType(component)) {
                        found.Add(component);
                        if (firstOnly) {
                            return found;
                        }
                    }
                }
            }
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type)) {
                foreach (ScriptableObject scriptable in s_ScriptableObjects) {
                    if (!scriptable.m_Destroyed && type.IsInstanceOfType(scriptable)) {
                        found.Add(scriptable);
                        if (firstOnly) {
                            return found;
                        }
                    }
                }
            }
            return found;
        }

        internal static Object FindByInstanceId(int id) {
            foreach (GameObject go in AllGameObjects(true)) {
                if (go.GetInstanceID() == id) {
                    return go;
                }
                foreach (Component component in go.m_Components) {
                    if (component.GetInstanceID() == id) {
                        return component;
                    }
                }
            }
            foreach (ScriptableObject scriptable in s_ScriptableObjects) {
                if (scriptable.GetInstanceID() == id) {
                    return scriptable;
                }
            }
            return null;
        }

        // GameObject.Find: an active object by name, or by path ("Parent/Child"; "/Root/Child"
        // starts at a root).
        internal static GameObject FindGameObject(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            if (name.IndexOf('/') < 0) {
                foreach (GameObject go in AllGameObjects(false)) {
                    if (go.name == name) {
                        return go;
                    }
                }
                return null;
            }
            bool fromRoot = name.StartsWith("/", StringComparison.Ordinal);
            string path = fromRoot ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? string.Empty : path.Substring(slash + 1);
            IEnumerable<GameObject> candidates = fromRoot ? (IEnumerable<GameObject>)AllRoots() : AllGameObjects(false);
            foreach (GameObject go in candidates) {
                if (!go.m_ActiveInHierarchy || go.name != first) {
                    continue;
                }
                Transform found = rest.Length == 0 ? go.m_Transform : go.m_Transform.Find(rest);
                if (found != null && found.m_GameObject.m_ActiveInHierarchy) {
                    return found.m_GameObject;
                }
            }
            return null;
        }

        internal static void RegisterScriptableObject(ScriptableObject scriptable) {
            s_ScriptableObjects.Add(scriptable);
        }

        internal static void UnregisterScriptableObject(ScriptableObject scriptable) {
            s_ScriptableObjects.Remove(scriptable);
        }

        internal static List<ScriptableObject> AllScriptableObjects() {
            List<ScriptableObject> all = new List<ScriptableObject>(s_ScriptableObjects);
            all.RemoveAll(s => s.m_Destroyed);
            return all;
        }

        // ------------------------------------------------------------------ loading

        internal static void SetContent(string sceneNameOrPath, Action<Scene> build) {
            if (build == null) {
                s_Content.Remove(sceneNameOrPath);
            } else {
                s_Content[sceneNameOrPath] = build;
            }
        }

        private static Action<Scene> ContentFor(SceneData data) {
            Action<Scene> build;
            if (s_Content.TryGetValue(data.path, out build) || s_Content.TryGetValue(data.name, out build)) {
                return build;
            }
            if (data.path.EndsWith(".unity", StringComparison.OrdinalIgnoreCase) && s_Content.TryGetValue(data.path.Substring(0, data.path.Length - 6), out build)) {
                return build;
            }
            return null;
        }

        internal static AsyncOperation QueueLoad(string nameOrPath, int buildIndex, LoadSceneMode mode, bool ignoreActivationFlag) {
            string name;
            string path;
            if (nameOrPath == null) {
                if (buildIndex < 0) {
                    throw new ArgumentException("Scene build index " + buildIndex + " is out of range.");
                }
                // A scene loaded by build index is named "Scene" plus the index, so 3 gives
                // "Scene3" at "Assets/Scenes/Scene3.unity", and any non-negative index loads.
                // Unity gives the name and path of the scene at that index in the build settings
                // and rejects an index past their end.
                name = "Scene" + buildIndex;
                path = "Assets/Scenes/" + name + ".unity";
            } else {
                if (nameOrPath.Length == 0) {
                    throw new ArgumentException("Scene name is empty.");
                }
                string trimmed = nameOrPath.EndsWith(".unity", StringComparison.OrdinalIgnoreCase) ? nameOrPath.Substring(0, nameOrPath.Length - 6) : nameOrPath;
                int slash = trimmed.LastIndexOf('/');
                name = slash < 0 ? trimmed : trimmed.Substring(slash + 1);
                // A scene loaded by bare name, "Gym", gets the path "Gym.unity" here, while
                // "Assets/Scenes/Gym" gets "Assets/Scenes/Gym.unity". In Unity a scene's path is
                // always its asset path in the project, however it was asked for.
                path = trimmed + ".unity";
            }
            SceneOperation operation = new SceneOperation();
            operation.m_Step = op => {
                op.m_Progress = 0.9f;
                if (!ignoreActivationFlag && !op.allowSceneActivation) {
                    return false;
                }
                Activate(name, path, buildIndex, mode);
                return true;
            };
            CoreLoop.AddOperation(operation);
            return operation;
        }

        private static void Activate(string name, string path, int buildIndex, LoadSceneMode mode) {
            SceneData data = NewScene(name, path, buildIndex);
            s_Loaded.Add(data);
            if (mode == LoadSceneMode.Single) {
                SetActive(data);
                foreach (SceneData old in s_Loaded.ToArray()) {
                    if (!ReferenceEquals(old, data)) {
                        Unload(old);
                    }
                }
            } else if (s_Active == null || !s_ByHandle.ContainsKey(s_Active.handle)) {
                SetActive(data);
            }
            Action<Scene> build = ContentFor(data);
            if (build != null) {
                SceneData previous = s_Building;
                s_Building = data;
                try {
                    build(data.AsScene());
                } catch (Exception e) {
                    Debug.LogException(e);
                } finally {
                    s_Building = previous;
                }
            }
            data.isLoaded = true;
            if (mode == LoadSceneMode.Single) {
            }
            SceneManager.RaiseSceneLoaded(data.AsScene(), mode);
        }

        internal static AsyncOperation QueueUnload(SceneData data) {
            if (data == null || data.isDontDestroyOnLoad || !data.isLoaded || data.isUnloading) {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            int remaining = 0;
            foreach (SceneData loaded in s_Loaded) {
                if (!loaded.isUnloading) {
                    remaining++;
                }
            }
            if (remaining <= 1) {
                Debug.LogWarning("Unloading the last loaded scene " + data.path + "(" + data.name + "), is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
                return null;
            }
            data.isUnloading = true;
            SceneOperation operation = new SceneOperation();
            operation.m_Step = op => {
                Unload(data);
                return true;
            };
            CoreLoop.AddOperation(operation);
            return operation;
        }

        private static void Unload(SceneData data) {
            if (!s_ByHandle.ContainsKey(data.handle)) {
                return;
            }
            foreach (GameObject root in data.roots.ToArray()) {
                CoreLoop.DestroyNow(root);
            }
            Scene scene = data.AsScene();
            data.isLoaded = false;
            s_Loaded.Remove(data);
            if (ReferenceEquals(s_Active, data)) {
                if (s_Loaded.Count > 0) {
                    SetActive(s_Loaded[0]);
                } else {
                    s_Active = null;
                }
            }
            SceneManager.RaiseSceneUnloaded(scene);
            s_ByHandle.Remove(data.handle);
            if (s_Active == null) {
                // Never left without a scene to put new objects in.
                s_Active = NewScene("Untitled", string.Empty, -1);
                s_Active.isLoaded = true;
                s_Loaded.Add(s_Active);
            }
        }
    }
}
