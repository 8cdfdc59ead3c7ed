// Stand-in for UnityEngine's Shader, Material and MaterialPropertyBlock (the Unity engine cannot
// be had here): property ids are stable per name, materials, property blocks and shader globals
// keep the values set on them in dictionaries and give them back; no shader is compiled and
// nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>The property values shared by Material, MaterialPropertyBlock and Shader's globals.</summary>
    internal sealed class ShaderPropertySheet {
        // The material the values belong to; a member-wise copy of a material notices it holds
        // another's sheet and takes a copy before using it.
        public object owner;
        public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public bool IsEmpty {
            get {
                return floats.Count == 0 && colors.Count == 0 && vectors.Count == 0 && textures.Count == 0;
            }
        }

        public bool Has(int id) {
            return floats.ContainsKey(id) || colors.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id);
        }

        public void Clear() {
            floats.Clear();
            colors.Clear();
            vectors.Clear();
            textures.Clear();
        }

        public void CopyFrom(ShaderPropertySheet other) {
            Clear();
            AddFrom(other);
        }

        public void AddFrom(ShaderPropertySheet other) {
            foreach (KeyValuePair<int, float> p in other.floats) { floats[p.Key] = p.Value; }
            foreach (KeyValuePair<int, Color> p in other.colors) { colors[p.Key] = p.Value; }
            foreach (KeyValuePair<int, Vector4> p in other.vectors) { vectors[p.Key] = p.Value; }
            foreach (KeyValuePair<int, Texture> p in other.textures) { textures[p.Key] = p.Value; }
        }

        // Colours and vectors are one kind of property to a shader: either setter serves either getter.
        public void SetColor(int id, Color value) {
            colors[id] = value;
            vectors.Remove(id);
        }

        public void SetVector(int id, Vector4 value) {
            vectors[id] = value;
            colors.Remove(id);
        }

        public Color GetColor(int id) {
            Color c;
            if (colors.TryGetValue(id, out c)) {
                return c;
            }
            Vector4 v;
            if (vectors.TryGetValue(id, out v)) {
                return new Color(v.x, v.y, v.z, v.w);
            }
            return new Color(0f, 0f, 0f, 0f);
        }

        public Vector4 GetVector(int id) {
            Vector4 v;
            if (vectors.TryGetValue(id, out v)) {
                return v;
            }
            Color c;
            if (colors.TryGetValue(id, out c)) {
                return new Vector4(c.r, c.g, c.b, c.a);
            }
            return Vector4.zero;
        }

        public float GetFloat(int id) {
            float f;
            return floats.TryGetValue(id, out f) ? f : 0f;
        }

        public Texture GetTexture(int id) {
            Texture t;
            return textures.TryGetValue(id, out t) ? t : null;
        }
    }

    public sealed class Shader : Object {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly ShaderPropertySheet s_Globals = new ShaderPropertySheet();
        private static readonly object s_Lock = new object();

        private Shader(string shaderName) {
            name = shaderName;
        }

        /// <summary>The same shader object for the same name, made on first request.</summary>
        public static Shader Find(string name) {
            if (name == null) {
                return null;
            }
            lock (s_Lock) {
                Shader shader;
                if (!s_Shaders.TryGetValue(name, out shader) || shader == null) {
                    shader = new Shader(name);
                    s_Shaders[name] = shader;
                }
                return shader;
            }
        }

        /// <summary>One id per property name for the whole run, handed out in order of first use.</summary>
        public static int PropertyToID(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            lock (s_Lock) {
                int id;
                if (!s_PropertyIds.TryGetValue(name, out id)) {
                    id = s_PropertyIds.Count + 1;
                    s_PropertyIds[name] = id;
                }
                return id;
            }
        }

        public bool isSupported { get { return true; } }
        public int renderQueue { get; internal set; } = 2000;

        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { lock (s_Lock) { s_Globals.floats[nameID] = value; } }
        public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { lock (s_Lock) { return s_Globals.GetFloat(nameID); } }

    }

    public class Material : Object {
        private static readonly int s_ColorId = Shader.PropertyToID("_Color");
        private static readonly int s_MainTexId = Shader.PropertyToID("_MainTex");

        private Shader m_Shader;
        private ShaderPropertySheet m_OwnProperties;
        private int m_RenderQueue = -1;

        public Material(Shader shader) {
            m_Shader = shader;
        }

        private ShaderPropertySheet m_Properties {
            get {
                if (m_OwnProperties == null || !ReferenceEquals(m_OwnProperties.owner, this)) {
                    ShaderPropertySheet own = new ShaderPropertySheet();
                    if (m_OwnProperties != null) {
                        own.AddFrom(m_OwnProperties);
                    }
                    own.owner = this;
                    m_OwnProperties = own;
                }
                return m_OwnProperties;
            }
        }

        /// <summary>A copy of another material: shader, properties and render queue.</summary>
        public Material(Material source) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            name = source.name;
            m_Shader = source.m_Shader;
            CopyAllFrom(source);
            m_RenderQueue = source.m_RenderQueue;
            enableInstancing = source.enableInstancing;
        }

        private void CopyAllFrom(Material source) {
            // New containers, so a member-wise copy made elsewhere never shares them afterwards.
            ShaderPropertySheet properties = new ShaderPropertySheet();
            properties.AddFrom(source.m_Properties);
            properties.owner = this;
            m_OwnProperties = properties;
        }

        public Shader shader {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public Color color {
            get { return GetColor(s_ColorId); }
            set { SetColor(s_ColorId, value); }
        }

        public Texture mainTexture {
            get { return GetTexture(s_MainTexId); }
            set { SetTexture(s_MainTexId, value); }
        }

        /// <summary>-1 (the default) means the shader's queue.</summary>
        public int renderQueue {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public bool enableInstancing { get; set; }

        /// <summary>
        /// No shader declares properties here, so a material has the properties that were set on
        /// it (or copied into it).
        /// </summary>
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_Properties.Has(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Properties.floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Properties.GetFloat(nameID); }

        // The engine keeps integer properties as floats.
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Properties.SetColor(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Properties.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Properties.SetVector(nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_Properties.GetVector(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Properties.textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Properties.GetTexture(nameID); }
    }

    public sealed class MaterialPropertyBlock {
        private readonly ShaderPropertySheet m_Properties = new ShaderPropertySheet();

        public bool isEmpty { get { return m_Properties.IsEmpty; } }

        public void Clear() { m_Properties.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other) { m_Properties.CopyFrom(other.m_Properties); }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_Properties.Has(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Properties.floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Properties.GetFloat(nameID); }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Properties.SetColor(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Properties.GetColor(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Properties.SetVector(nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_Properties.GetVector(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }

        /// <summary>A property block can not hold a null texture; the engine throws.</summary>
        public void SetTexture(int nameID, Texture value) {
            if ((object)value == null) {
                throw new ArgumentNullException("value");
            }
            m_Properties.textures[nameID] = value;
        }

        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Properties.GetTexture(nameID); }
    }
}
