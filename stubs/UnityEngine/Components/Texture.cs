// Stand-in for UnityEngine's Texture, Texture2D, Texture2DArray, RenderTexture and their enums
// (the Unity engine cannot be had here): textures keep their size, settings and CPU-side pixels
// (stored at the precision of their format, sampled with the wrap mode); nothing is uploaded to a
// graphics device.
using System;

namespace UnityEngine {
    public enum TextureFormat {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63,
        RG16 = 62
    }

    public enum TextureWrapMode {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum FilterMode {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum RenderTextureFormat {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGBFloat = 11,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        DefaultHDR = 9
    }

    public enum RenderTextureReadWrite {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public class Texture : Object {
        protected int m_Width;
        protected int m_Height;

        protected Texture() {
        }

        public virtual int width {
            get { return m_Width; }
            set { throw new NotSupportedException("Texture.width can not be set on this texture type."); }
        }

        public virtual int height {
            get { return m_Height; }
            set { throw new NotSupportedException("Texture.height can not be set on this texture type."); }
        }

        public TextureWrapMode wrapMode { get; set; }
        public TextureWrapMode wrapModeU { get { return wrapMode; } set { wrapMode = value; } }
        public TextureWrapMode wrapModeV { get { return wrapMode; } set { wrapMode = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual int mipmapCount { get { return 1; } }
        public virtual bool isReadable { get { return false; } }

        public Vector2 texelSize {
            get { return new Vector2(m_Width == 0 ? 0f : 1f / m_Width, m_Height == 0 ? 0f : 1f / m_Height); }
        }

        internal static int WrapCoordinate(int coordinate, int size, TextureWrapMode mode) {
            if (size <= 0) {
                return 0;
            }
            switch (mode) {
                case TextureWrapMode.Clamp:
                    return coordinate < 0 ? 0 : coordinate >= size ? size - 1 : coordinate;
                case TextureWrapMode.Mirror: {
                    int period = size * 2;
                    int m = ((coordinate % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                }
                case TextureWrapMode.MirrorOnce: {
                    int c = coordinate < 0 ? -coordinate - 1 : coordinate;
                    return c >= size ? size - 1 : c;
                }
                default:
                    return ((coordinate % size) + size) % size;
            }
        }

        internal static int MipCount(int width, int height) {
            int count = 1;
            int size = Math.Max(width, height);
            while (size > 1) {
                size /= 2;
                count++;
            }
            return count;
        }

        /// <summary>
        /// A colour as the format stores it: 8-bit channels are quantised, channels the format
        /// lacks read as the engine gives them (alpha 1; colour 1 for alpha-only formats).
        /// </summary>
        internal static Color StoreAs(TextureFormat format, Color c) {
            switch (format) {
                case TextureFormat.RGBAHalf:
                case TextureFormat.RGBAFloat:
                    return c;
                case TextureFormat.RHalf:
                case TextureFormat.RFloat:
                    return new Color(c.r, 1f, 1f, 1f);
                case TextureFormat.RGHalf:
                case TextureFormat.RGFloat:
                    return new Color(c.r, c.g, 1f, 1f);
                case TextureFormat.Alpha8:
                    return new Color(1f, 1f, 1f, Quantize(c.a, 255f));
                case TextureFormat.R8:
                    return new Color(Quantize(c.r, 255f), 1f, 1f, 1f);
                case TextureFormat.R16:
                    return new Color(Quantize(c.r, 65535f), 1f, 1f, 1f);
                case TextureFormat.RG16:
                    return new Color(Quantize(c.r, 255f), Quantize(c.g, 255f), 1f, 1f);
                case TextureFormat.RGB24:
                case TextureFormat.DXT1:
                    return new Color(Quantize(c.r, 255f), Quantize(c.g, 255f), Quantize(c.b, 255f), 1f);
                case TextureFormat.RGB565:
                    return new Color(Quantize(c.r, 31f), Quantize(c.g, 63f), Quantize(c.b, 31f), 1f);
                case TextureFormat.ARGB4444:
                case TextureFormat.RGBA4444:
                    return new Color(Quantize(c.r, 15f), Quantize(c.g, 15f), Quantize(c.b, 15f), Quantize(c.a, 15f));
                default:
                    return new Color(Quantize(c.r, 255f), Quantize(c.g, 255f), Quantize(c.b, 255f), Quantize(c.a, 255f));
            }
        }

        private static float Quantize(float value, float levels) {
            if (value <= 0f) {
                return 0f;
            }
            if (value >= 1f) {
                return 1f;
            }
            return (float)Math.Round(value * levels) / levels;
        }
    }

    public class Texture2D : Texture {
        private TextureFormat m_Format;
        private Color[] m_Pixels;
        private bool m_MipChain;
        private bool m_Linear;
        private bool m_IsReadable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            if (width < 0 || height < 0) {
                throw new ArgumentException("Texture dimensions can not be negative.");
            }
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Linear = linear;
            m_Pixels = new Color[width * height];
        }

        public TextureFormat format { get { return m_Format; } }
        public override int mipmapCount { get { return m_MipChain ? MipCount(m_Width, m_Height) : 1; } }
        public override bool isReadable { get { return m_IsReadable; } }
        public bool alphaIsTransparency { get; set; }

        private void CheckReadable() {
            if (!m_IsReadable) {
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts. You can make the texture readable in the Texture Import Settings.");
            }
        }

        public Color GetPixel(int x, int y) {
            CheckReadable();
            if (m_Width == 0 || m_Height == 0) {
                return Color.clear;
            }
            return m_Pixels[WrapCoordinate(y, m_Height, wrapMode) * m_Width + WrapCoordinate(x, m_Width, wrapMode)];
        }

        public Color GetPixel(int x, int y, int mipLevel) {
            return GetPixel(x, y);
        }

        /// <summary>
        /// Bilinear sample at normalised coordinates, pixel centres at (i + 0.5) / size, edges
        /// following the wrap mode.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) {
            CheckReadable();
            if (m_Width == 0 || m_Height == 0) {
                return Color.clear;
            }
            float fx = u * m_Width - 0.5f;
            float fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color c00 = GetPixel(x0, y0);
            Color c10 = GetPixel(x0 + 1, y0);
            Color c01 = GetPixel(x0, y0 + 1);
            Color c11 = GetPixel(x0 + 1, y0 + 1);
            Color bottom = c00 * (1f - tx) + c10 * tx;
            Color top = c01 * (1f - tx) + c11 * tx;
            return bottom * (1f - ty) + top * ty;
        }

        public Color GetPixelBilinear(float u, float v, int mipLevel) {
            return GetPixelBilinear(u, v);
        }

        public Color[] GetPixels() {
            CheckReadable();
            return (Color[])m_Pixels.Clone();
        }

        public Color[] GetPixels(int miplevel) {
            return GetPixels();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            CheckReadable();
            CheckBlock(x, y, blockWidth, blockHeight);
            Color[] result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++) {
                Array.Copy(m_Pixels, (y + row) * m_Width + x, result, row * blockWidth, blockWidth);
            }
            return result;
        }

        public Color32[] GetPixels32() {
            CheckReadable();
            Color32[] result = new Color32[m_Pixels.Length];
            for (int i = 0; i < m_Pixels.Length; i++) {
                result[i] = m_Pixels[i];
            }
            return result;
        }

        public Color32[] GetPixels32(int miplevel) {
            return GetPixels32();
        }

        private void CheckBlock(int x, int y, int blockWidth, int blockHeight) {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height) {
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + "," + y + " " + blockWidth + "x" + blockHeight + " in " + m_Width + "x" + m_Height + ").");
            }
        }

        /// <summary>Out-of-range coordinates are clamped or wrapped by the wrap mode, as the engine does.</summary>
        public void SetPixel(int x, int y, Color color) {
            CheckReadable();
            if (m_Width == 0 || m_Height == 0) {
                return;
            }
            m_Pixels[WrapCoordinate(y, m_Height, wrapMode) * m_Width + WrapCoordinate(x, m_Width, wrapMode)] = StoreAs(m_Format, color);
        }

        public void SetPixel(int x, int y, Color color, int mipLevel) {
            SetPixel(x, y, color);
        }

        public void SetPixels(Color[] colors) {
            SetPixels(0, 0, m_Width, m_Height, colors);
        }

        public void SetPixels(Color[] colors, int miplevel) {
            SetPixels(colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            CheckReadable();
            if (colors == null) {
                throw new ArgumentNullException("colors");
            }
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) {
                throw new ArgumentException("Array size must be at least width*height (" + (blockWidth * blockHeight) + ").");
            }
            for (int row = 0; row < blockHeight; row++) {
                for (int col = 0; col < blockWidth; col++) {
                    m_Pixels[(y + row) * m_Width + x + col] = StoreAs(m_Format, colors[row * blockWidth + col]);
                }
            }
        }

        public void SetPixels32(Color32[] colors) {
            SetPixels32(0, 0, m_Width, m_Height, colors);
        }

        public void SetPixels32(Color32[] colors, int miplevel) {
            SetPixels32(colors);
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors) {
            if (colors == null) {
                throw new ArgumentNullException("colors");
            }
            Color[] converted = new Color[colors.Length];
            for (int i = 0; i < colors.Length; i++) {
                converted[i] = colors[i];
            }
            SetPixels(x, y, blockWidth, blockHeight, converted);
        }

        /// <summary>Would upload the pixels; here it only ends readability when asked.</summary>
        public void Apply() {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps) {
            Apply(updateMipmaps, false);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) {
            CheckReadable();
            if (makeNoLongerReadable) {
                m_IsReadable = false;
            }
        }

        public bool Reinitialize(int width, int height) {
            return Reinitialize(width, height, m_Format, m_MipChain);
        }

        /// <summary>New size and format; the pixels become undefined (here: clear).</summary>
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) {
            if (width < 0 || height < 0) {
                return false;
            }
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_MipChain = hasMipMap;
            m_Pixels = new Color[width * height];
            m_IsReadable = true;
            return true;
        }

        public bool Resize(int width, int height) {
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) {
            return Reinitialize(width, height, format, hasMipMap);
        }

        private static Texture2D s_WhiteTexture;
        private static Texture2D s_BlackTexture;

        public static Texture2D whiteTexture {
            get {
                if (s_WhiteTexture == null) {
                    s_WhiteTexture = SolidTexture("UnityWhite", Color.white);
                }
                return s_WhiteTexture;
            }
        }

        public static Texture2D blackTexture {
            get {
                if (s_BlackTexture == null) {
                    s_BlackTexture = SolidTexture("UnityBlack", new Color(0f, 0f, 0f, 0f));
                }
                return s_BlackTexture;
            }
        }

        private static Texture2D SolidTexture(string textureName, Color color) {
            Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            texture.name = textureName;
            Color[] pixels = new Color[16];
            for (int i = 0; i < pixels.Length; i++) {
                pixels[i] = color;
            }
            texture.SetPixels(pixels);
            texture.Apply(false, true);
            return texture;
        }
    }

    public sealed class Texture2DArray : Texture {
        private readonly TextureFormat m_Format;
        private readonly int m_Depth;
        private readonly Color[][] m_Slices;
        private readonly bool m_MipChain;

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) : this(width, height, depth, textureFormat, mipChain, false) {
        }

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear) {
            if (width < 0 || height < 0 || depth <= 0) {
                throw new ArgumentException("Texture2DArray dimensions must be positive.");
            }
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Slices = new Color[depth][];
            for (int i = 0; i < depth; i++) {
                m_Slices[i] = new Color[width * height];
            }
        }

        public int depth { get { return m_Depth; } }
        public TextureFormat format { get { return m_Format; } }
        public override int mipmapCount { get { return m_MipChain ? MipCount(m_Width, m_Height) : 1; } }
        public override bool isReadable { get { return true; } }

        private Color[] Slice(int arrayElement) {
            if (arrayElement < 0 || arrayElement >= m_Depth) {
                throw new ArgumentOutOfRangeException("arrayElement", arrayElement, "Texture2DArray element out of range.");
            }
            return m_Slices[arrayElement];
        }

        public Color[] GetPixels(int arrayElement) {
            return (Color[])Slice(arrayElement).Clone();
        }

        public Color[] GetPixels(int arrayElement, int miplevel) {
            return GetPixels(arrayElement);
        }

        public Color32[] GetPixels32(int arrayElement) {
            Color[] slice = Slice(arrayElement);
            Color32[] result = new Color32[slice.Length];
            for (int i = 0; i < slice.Length; i++) {
                result[i] = slice[i];
            }
            return result;
        }

        public void SetPixels(Color[] colors, int arrayElement) {
            Color[] slice = Slice(arrayElement);
            if (colors == null || colors.Length < slice.Length) {
                throw new ArgumentException("Array size must be at least width*height.");
            }
            // A new slice array, so a member-wise copy of this texture keeps its own pixels.
            Color[] stored = new Color[slice.Length];
            for (int i = 0; i < stored.Length; i++) {
                stored[i] = StoreAs(m_Format, colors[i]);
            }
            m_Slices[arrayElement] = stored;
        }

        public void SetPixels(Color[] colors, int arrayElement, int miplevel) {
            SetPixels(colors, arrayElement);
        }

        public void SetPixels32(Color32[] colors, int arrayElement) {
            if (colors == null) {
                throw new ArgumentNullException("colors");
            }
            Color[] converted = new Color[colors.Length];
            for (int i = 0; i < colors.Length; i++) {
                converted[i] = colors[i];
            }
            SetPixels(converted, arrayElement);
        }

        public void Apply() {
        }

        public void Apply(bool updateMipmaps) {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) {
        }
    }

    public class RenderTexture : Texture {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) {
        }

        public override int width { get { return m_Width; } set { m_Width = value; } }
        public override int height { get { return m_Height; } set { m_Height = value; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        private bool m_Created;

        public bool Create() {
            m_Created = true;
            return true;
        }

        public bool IsCreated() {
            return m_Created;
        }

        public void Release() {
            m_Created = false;
        }
    }
}
