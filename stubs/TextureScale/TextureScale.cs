// Stand-in for the third-party TextureScale script (bilinear texture resize), for running the game's scripts off-engine.
using UnityEngine;

public static class TextureScale
{
    // Resizes tex in place to newWidth x newHeight, each new pixel blended from the four nearest old ones.
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int w = tex.width, h = tex.height;
        Color[] old = tex.GetPixels();
        tex.Resize(newWidth, newHeight);
        if (old.Length == 0)
            return;
        float rx = newWidth > 1 ? (w - 1) / (float)(newWidth - 1) : 0f;
        float ry = newHeight > 1 ? (h - 1) / (float)(newHeight - 1) : 0f;
        for (int y = 0; y < newHeight; y++)
        {
            float fy = y * ry;
            int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, h - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * rx;
                int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, w - 1);
                Color bottom = Color.Lerp(old[y0 * w + x0], old[y0 * w + x1], fx - x0);
                Color top = Color.Lerp(old[y1 * w + x0], old[y1 * w + x1], fx - x0);
                tex.SetPixel(x, y, Color.Lerp(bottom, top, fy - y0));
            }
        }
    }
}
