/*
 * Extension methods on Texture2D that change a texture in place: Rotate turns its pixels by an
 * angle and writes them back, and Scale passes the texture to TextureScale.Bilinear to resize it.
 */
using System;
using UnityEngine;

namespace Texture2DExtensions
{
    public static class Texture2DExtension
    {
        // Turns the pixels in place about the centre, counter-clockwise by angle degrees; what
        // comes from outside the texture is clear.
        public static void Rotate(this Texture2D tex, float angle)
        {
            Color[] source = tex.GetPixels();
            Color[] pixels = new Color[source.Length];
            float cos = (float)Math.Cos(angle * Math.PI / 180);
            float sin = (float)Math.Sin(angle * Math.PI / 180);
            float cx = (tex.width - 1) / 2f;
            float cy = (tex.height - 1) / 2f;
            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    // Each target pixel looks up its source by rotating back, so the result has no
                    // holes, and rounding picks the nearest source pixel. Example with a 512-wide
                    // texture at 90 degrees: cx is 255.5, cos is about 0 and sin is 1, so target
                    // (511, 0) gives sx = round(255.5 - 255.5) = 0 and sy = round(255.5 - 255.5) =
                    // 0, which is the source pixel (0, 0).
                    int sx = (int)Math.Round(cx + (x - cx) * cos + (y - cy) * sin);
                    int sy = (int)Math.Round(cy - (x - cx) * sin + (y - cy) * cos);
                    if (sx >= 0 && sx < tex.width && sy >= 0 && sy < tex.height)
                    {
                        pixels[y * tex.width + x] = source[sy * tex.width + sx];
                    }
                }
            }
            // Pixels left unset still hold the Color default, which is all zero.
            tex.SetPixels(pixels);
            tex.Apply();
        }

        public static void Scale(this Texture2D tex, int width, int height)
        {
            TextureScale.Bilinear(tex, width, height);
        }
    }
}
