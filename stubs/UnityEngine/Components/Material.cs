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
        public readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public void Clear() {
            floats.Clear();
            colors.Clear();
            textures.Clear();
        }

        public void CopyFrom(ShaderPropertySheet other) {
            Clear();
            AddFrom(other);
        }

        public void AddFrom(ShaderPropertySheet other) {
            foreach (KeyValuePair<int, float> p in other.floats) { floats[p.Key] = p.Value; }
            foreach (KeyValuePair<int, Color> p in other.colors) { colors[p.Key] = p.Value; }
            foreach (KeyValuePair<int, Texture> p in other.textures) { textures[p.Key] = p.Value; }
        }

        public void SetColor(int id, Color value) {
            colors[id] = value;
        }

        public Color GetColor(int id) {
            Color c;
            return colors.TryGetValue(id, out c) ? c : new Color(0f, 0f, 0f, 0f);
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

        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { lock (s_Lock) { s_Globals.floats[nameID] = value; } }

    }

    public class Material : Object {
        private static readonly int s_ColorId = Shader.PropertyToID("_Color");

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

        public Color color {
            get { return GetColor(s_ColorId); }
            set { SetColor(s_ColorId, value); }
        }

        public bool enableInstancing { get; set; }

        public void SetColor(int nameID, Color value) { m_Properties.SetColor(nameID, value); }
        public Color GetColor(int nameID) { return m_Properties.GetColor(nameID); }

        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Properties.GetTexture(nameID); }
    }

    public sealed class MaterialPropertyBlock {
        private readonly ShaderPropertySheet m_Properties = new ShaderPropertySheet();

        public void Clear() { m_Properties.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other) { m_Properties.CopyFrom(other.m_Properties); }

        public void SetFloat(int nameID, float value) { m_Properties.floats[nameID] = value; }

        public void SetColor(int nameID, Color value) { m_Properties.SetColor(nameID, value); }

        /// <summary>A property block can not hold a null texture; the engine throws.</summary>
        public void SetTexture(int nameID, Texture value) {
            if ((object)value == null) {
                throw new ArgumentNullException("value");
            }
            m_Properties.textures[nameID] = value;
        }

    }
}
