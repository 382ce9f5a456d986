// Stand-in for the Unity engine: Texture, Texture2D (a real pixel array), RenderTexture and their enums.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        Default = 7
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public class Texture : Object
    {
        protected int m_width;
        protected int m_height;

        public TextureWrapMode wrapMode;

        public virtual int width { get { return m_width; } }
        public virtual int height { get { return m_height; } }
    }

    public class Texture2D : Texture
    {
        private Color[] m_pixels;

        public TextureFormat format;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
            : this(width, height, format, mipmap, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            m_width = width;
            m_height = height;
            this.format = format;
            name = "";
            m_pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_width - 1);
                y = Mathf.Clamp(y, 0, m_height - 1);
            }
            else
            {
                x = ((x % m_width) + m_width) % m_width;
                y = ((y % m_height) + m_height) % m_height;
            }
            return m_pixels[y * m_width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height)
            {
                m_pixels[y * m_width + x] = color;
            }
        }

        public void SetPixels(Color[] colors)
        {
            // Any length other than width*height throws here, a longer array included, while Unity
            // rejects only a too-short one.
            if (colors.Length != m_pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, m_pixels, colors.Length);
        }

        /// <summary>
        /// Empty here, while Unity uploads the pixel changes to the GPU, so m_pixels is the only
        /// copy of the image.
        /// </summary>
        public void Apply()
        {
        }

        public bool Resize(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color[width * height];
            return true;
        }

        // Copies a block of the active render target, which holds a blank image here.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 1f));
                }
            }
        }

        // Reads the image size from a PNG's IHDR chunk; the pixels are left blank.
        public bool LoadImage(byte[] data)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Only PNG is recognised, so JPG data returns false here, though Unity decodes JPG as
            // well.
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < sig.Length; i++)
            {
                if (data[i] != sig[i])
                {
                    return false;
                }
            }
            Resize(ReadInt(data, 16), ReadInt(data, 20));
            return true;
        }

        private static int ReadInt(byte[] d, int at)
        {
            return (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public int depth;
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
            this.depth = depth;
            this.format = format;
            name = "";
        }

        public void Release()
        {
        }

        /// <summary>
        /// Each call builds a new texture, while Unity hands out pooled ones of matching size and
        /// format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        /// <summary>
        /// With no pool, this only calls the empty Release.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            temp.Release();
        }
    }
}
