/*
 * Resizes a texture in place with bilinear filtering. The source pixels are read first, and the
 * new pixel array is then written back into the resized texture. Texture2DExtension.Scale reaches
 * this code through its Bilinear method.
 */
using System;
using UnityEngine;

public class TextureScale
{
    // Resizes tex in place; each new pixel is the bilinear mix of the four source pixels around its
    // centre.
    public static void Bilinear(Texture2D tex, int width, int height)
    {
        Color[] source = tex.GetPixels();
        int sourceWidth = tex.width;
        int sourceHeight = tex.height;
        Color[] pixels = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            // v maps a target row centre to source rows. Example, 512 rows down to 16: y = 0 gives
            // 0.5 * 512 / 16 - 0.5 = 15.5, so rows 15 and 16 are mixed half and half. When
            // enlarging, the clamp keeps edge rows inside: 2 rows up to 4 at y = 0 gives -0.25,
            // which becomes 0.
            float v = Math.Clamp((y + 0.5f) * sourceHeight / height - 0.5f, 0f, sourceHeight - 1);
            int y0 = (int)v;
            // On the last source row y1 equals y0, so the edge row is repeated rather than read
            // past the end.
            int y1 = Math.Min(y0 + 1, sourceHeight - 1);
            for (int x = 0; x < width; x++)
            {
                float u = Math.Clamp((x + 0.5f) * sourceWidth / width - 0.5f, 0f, sourceWidth - 1);
                int x0 = (int)u;
                int x1 = Math.Min(x0 + 1, sourceWidth - 1);
                Color bottom = Lerp(source[y0 * sourceWidth + x0], source[y0 * sourceWidth + x1], u - x0);
                Color top = Lerp(source[y1 * sourceWidth + x0], source[y1 * sourceWidth + x1], u - x0);
                pixels[y * width + x] = Lerp(bottom, top, v - y0);
            }
        }
        // The source was copied before Resize, because Resize does not keep the old pixels.
        tex.Resize(width, height);
        tex.SetPixels(pixels);
        tex.Apply();
    }

    /// <summary>
    /// Mixes each channel, alpha included; t is 0 for a and 1 for b.
    /// </summary>
    static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
