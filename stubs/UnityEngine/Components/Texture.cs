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
                // DXT1 here, and DXT5 through the default case, keep 8 bits per channel, while
                // Unity stores both in compressed blocks that keep less precision.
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
        private bool m_IsReadable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) {
        }

        /// <summary>
        /// mipChain and linear are ignored in this stub, which keeps one level of pixels; Unity
        /// also builds a chain of smaller mip levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            if (width < 0 || height < 0) {
                throw new ArgumentException("Texture dimensions can not be negative.");
            }
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Pixels = new Color[width * height];
        }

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

        public Color32[] GetPixels32() {
            CheckReadable();
            Color32[] result = new Color32[m_Pixels.Length];
            for (int i = 0; i < m_Pixels.Length; i++) {
                result[i] = m_Pixels[i];
            }
            return result;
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

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) {
            CheckReadable();
            if (makeNoLongerReadable) {
                m_IsReadable = false;
            }
        }
    }

    /// <summary>
    /// This stub adds no members of its own, while Unity's Texture2DArray has a depth and takes its
    /// size and format in its constructors.
    /// </summary>
    public sealed class Texture2DArray : Texture {
    }

    /// <summary>
    /// Only a size is kept, and setting it changes no storage; Unity's RenderTexture also has a
    /// format, a depth buffer and Create and Release, which this stub lacks.
    /// </summary>
    public class RenderTexture : Texture {
        public override int width { get { return m_Width; } set { m_Width = value; } }
        public override int height { get { return m_Height; } set { m_Height = value; } }
    }
}
