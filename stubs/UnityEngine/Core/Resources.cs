// Stand-in for UnityEngine's Resources and TextAsset (the Unity engine cannot be had here):
// Resources.Load reads the resources the project ships, the files under a folder named
// "Resources" in the numbered folders (0NN_*/Resources/<path>.<ext> or 0NN_*/src/**/Resources/...).
// A path names the file without its extension, from its Resources folder, without regard to case.
// Where they are found: the folders listed in SGC_RESOURCES_PATH (each one a Resources folder;
// several joined by the path separator) if it is set; else the Resources folders of the repository,
// found by walking up from AppContext.BaseDirectory to the folder that holds
// SportGamesCollection.csproj. A file loads as a TextAsset, or as a ScriptableObject of the asked
// type filled from the file's JSON (JsonUtility.FromJsonOverwrite). What is not found is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
    public class TextAsset : Object {
        private readonly byte[] m_Bytes;
        private string m_Text;

        public TextAsset() : this(string.Empty) {
        }

        public TextAsset(string text) {
            m_Text = text ?? string.Empty;
            m_Bytes = Encoding.UTF8.GetBytes(m_Text);
        }

        internal TextAsset(byte[] bytes) {
            m_Bytes = bytes;
        }

        public string text {
            get {
                if (m_Text == null) {
                    m_Text = DecodeText(m_Bytes);
                }
                return m_Text;
            }
        }

        public override string ToString() {
            return text;
        }

        internal static string DecodeText(byte[] bytes) {
            // UTF-8, with or without its byte order mark; a UTF-16 mark is honoured too.
            using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) {
                return reader.ReadToEnd();
            }
        }
    }

    public class Resources {
        private static List<string> s_Roots;
        private static Dictionary<string, List<string>> s_Files;
        private static string s_RootsKey;
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance) {
            if (path == null) {
                throw new ArgumentNullException("path");
            }
            if (systemTypeInstance == null) {
                throw new ArgumentNullException("systemTypeInstance");
            }
            string key = Normalize(path);
            string cacheKey = systemTypeInstance.FullName + "|" + key;
            Object cached;
            if (s_Loaded.TryGetValue(cacheKey, out cached) && cached != null) {
                return cached;
            }
            List<string> files;
            if (!Index().TryGetValue(key, out files)) {
                return null;
            }
            foreach (string file in Prefer(files, systemTypeInstance)) {
                Object asset = LoadFile(file, systemTypeInstance);
                if (asset != null) {
                    s_Loaded[cacheKey] = asset;
                    return asset;
                }
            }
            return null;
        }

        /// <summary>
        /// Nothing is unloaded here: the operation only runs its course, and every asset that Load
        /// cached in s_Loaded stays there. Unity frees loaded assets that nothing references any
        /// more.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() {
            AsyncOperation operation = new AsyncOperation();
            CoreLoop.AddOperation(operation);
            return operation;
        }

        internal static void ClearCache() {
            s_Loaded.Clear();
            s_Files = null;
        }

        private static string Normalize(string path) {
            string normalized = path.Replace('\\', '/').Trim('/');
            return normalized.ToLowerInvariant();
        }

        private static IEnumerable<string> Prefer(List<string> files, Type type) {
            if (typeof(ScriptableObject).IsAssignableFrom(type)) {
                return files.OrderBy(f => string.Equals(Path.GetExtension(f), ".json", StringComparison.OrdinalIgnoreCase) ? 0 : 1);
            }
            return files;
        }

        private static Object LoadFile(string file, Type type) {
            string name = Path.GetFileNameWithoutExtension(file);
            // Any file the index finds loads as a TextAsset here, an image or a sound file too. In
            // Unity only text-like files such as .txt, .json or .bytes are TextAssets, and
            // Load<TextAsset> of an image gives null.
            if (type.IsAssignableFrom(typeof(TextAsset))) {
                TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = name;
                return asset;
            }
            // An abstract type gives null here, since the JSON names no concrete class. In Unity,
            // Load with an abstract base type returns the stored asset of a derived class.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) {
                string json = TextAsset.DecodeText(File.ReadAllBytes(file)).Trim();
                if (!json.StartsWith("{", StringComparison.Ordinal)) {
                    return null;
                }
                ScriptableObject asset = ScriptableObject.CreateBare(type);
                // An asset, not an object of the scenes: EngineHost.Reset leaves it alone.
                CoreScenes.UnregisterScriptableObject(asset);
                JsonUtility.FromJsonOverwrite(json, asset);
                asset.name = name;
                CoreLoop.AwakenScriptableObject(asset);
                return asset;
            }
            return null;
        }

        private static Dictionary<string, List<string>> Index() {
            string rootsKey = Environment.GetEnvironmentVariable("SGC_RESOURCES_PATH") ?? string.Empty;
            if (s_Files != null && rootsKey == s_RootsKey) {
                return s_Files;
            }
            s_RootsKey = rootsKey;
            s_Roots = FindRoots(rootsKey);
            Dictionary<string, List<string>> files = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (string root in s_Roots) {
                foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
                    if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) {
                        continue;
                    }
                    string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                    string extension = Path.GetExtension(relative);
                    string key = (extension.Length > 0 ? relative.Substring(0, relative.Length - extension.Length) : relative).ToLowerInvariant();
                    List<string> list;
                    if (!files.TryGetValue(key, out list)) {
                        list = new List<string>();
                        files.Add(key, list);
                    }
                    list.Add(file);
                }
            }
            s_Files = files;
            return files;
        }

        private static List<string> FindRoots(string fromEnvironment) {
            List<string> roots = new List<string>();
            if (fromEnvironment.Length > 0) {
                foreach (string folder in fromEnvironment.Split(Path.PathSeparator)) {
                    if (folder.Length > 0 && Directory.Exists(folder)) {
                        roots.Add(Path.GetFullPath(folder));
                    }
                }
                return roots;
            }
            string repository = null;
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
                if (File.Exists(Path.Combine(dir.FullName, "SportGamesCollection.csproj"))) {
                    repository = dir.FullName;
                    break;
                }
            }
            if (repository == null) {
                return roots;
            }
            foreach (string numbered in Directory.GetDirectories(repository, "0*").OrderBy(d => d, StringComparer.Ordinal)) {
                AddResourceFolders(numbered, roots);
            }
            return roots;
        }

        private static void AddResourceFolders(string folder, List<string> roots) {
            foreach (string sub in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal)) {
                string name = Path.GetFileName(sub);
                if (name == "Resources") {
                    roots.Add(sub);
                } else if (name != "bin" && name != "obj" && !name.StartsWith(".", StringComparison.Ordinal)) {
                    AddResourceFolders(sub, roots);
                }
            }
        }
    }
}
