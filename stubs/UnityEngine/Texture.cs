// Stand-in for the Unity engine's textures (UnityEngine: Texture, Texture2D, TextureFormat, RenderTexture, Sprite, Font),
// for running the game's scripts off-engine. Texture2D keeps a pixel buffer; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { RGB24 = 3 }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            base.width = width;
            base.height = height;
            pixels = new Color[Math.Max(0, width * height)];
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        // There is no frame buffer to read from.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        // The raw RGBA bytes of the buffer, not a real PNG.
        public byte[] EncodeToPNG()
        {
            var bytes = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                bytes[i * 4] = (byte)(Mathf.Clamp01(c.r) * 255f);
                bytes[i * 4 + 1] = (byte)(Mathf.Clamp01(c.g) * 255f);
                bytes[i * 4 + 2] = (byte)(Mathf.Clamp01(c.b) * 255f);
                bytes[i * 4 + 3] = (byte)(Mathf.Clamp01(c.a) * 255f);
            }
            return bytes;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public int depth { get; set; }
        public static RenderTexture active { get; set; }
    }

    public sealed class Sprite : Object { }

    public sealed class Font : Object { }
}
