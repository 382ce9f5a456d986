/*
 * Builds small ARGB32 textures in code: a filled disc with a border ring, with soft or hard edges,
 * and a one-row gradient sampled from a callback. Both fill a Color array and hand it to
 * MakeTexture.
 */
using System;
using UnityEngine;

namespace Tools
{
    public static class TextureGenerator
    {
        // A disc filling the texture: color inside, a ring of borderWidth (a fraction of the radius) in borderColor,
        // transparent outside; the smooth form blends the edges over about a pixel.
        public static Texture2D CreateRadialTextureWithBorder(int size, Color color, float borderWidth, Color borderColor, bool mipmap, bool linear)
        {
            return CreateRadialTexture(size, color, borderWidth, borderColor, mipmap, linear, 1.0f);
        }

        /// <summary>
        /// blendPixels 0 makes blend fall to 1e-6, so both edges become hard steps.
        /// </summary>
        public static Texture2D CreateRadialTextureWithSharpBorder(int size, Color color, float borderWidth, Color borderColor, bool mipmap, bool linear)
        {
            return CreateRadialTexture(size, color, borderWidth, borderColor, mipmap, linear, 0.0f);
        }

        // One row of width pixels, each the color of its centre's offset (0..1) along the row.
        public static Texture2D GenerateLinearTexture(int width, bool mipmap, bool linear, Func<float, Color> colorAt)
        {
            Color[] pixels = new Color[width];
            for (int i = 0; i < width; ++i)
            {
                pixels[i] = colorAt((i + 0.5f) / width);
            }
            return MakeTexture(width, 1, pixels, mipmap, linear);
        }

        private static Texture2D CreateRadialTexture(int size, Color color, float borderWidth, Color borderColor, bool mipmap, bool linear, float blendPixels)
        {
            float radius = size / 2.0f;
            // blend is the edge width as a fraction of the radius: size 64 gives radius 32 and a
            // soft edge 1/32 wide; the +0.5 below centres each transition on its edge.
            float blend = Mathf.Max(blendPixels / radius, 1e-6f);
            float inner = 1.0f - borderWidth;
            // The border's RGB with zero alpha, so the fade at the rim lowers only alpha and keeps
            // the ring's colour.
            Color outside = new Color(borderColor.r, borderColor.g, borderColor.b, 0.0f);
            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; ++y)
            {
                for (int x = 0; x < size; ++x)
                {
                    // Distances are measured from pixel centres. With size 64 and borderWidth
                    // 0.25, inner is 0.75: at d = 0.75 a pixel is half colour, half border, and
                    // below about 0.734 it is pure colour.
                    float dx = x + 0.5f - radius;
                    float dy = y + 0.5f - radius;
                    float d = (float)Math.Sqrt(dx * dx + dy * dy) / radius;
                    Color c = Color.Lerp(color, borderColor, Mathf.Clamp01((d - inner) / blend + 0.5f));
                    pixels[y * size + x] = Color.Lerp(c, outside, Mathf.Clamp01((d - 1.0f) / blend + 0.5f));
                }
            }
            return MakeTexture(size, size, pixels, mipmap, linear);
        }

        private static Texture2D MakeTexture(int width, int height, Color[] pixels, bool mipmap, bool linear)
        {
            // SetPixels takes rows from the bottom up, matching y * size + x; Apply uploads the
            // pixels.
            Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, mipmap, linear);
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
