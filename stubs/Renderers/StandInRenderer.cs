// Stand-in for the outside renderers the program hands its renders to: the photo-real renderer and POV-Ray.
// It draws nothing: asked to render, it writes a blank white image of the asked size and format to the asked path.
using System;
using System.IO;
using UnityEngine;

namespace Renderers
{
    public static class StandInRenderer
    {
        /// <summary>
        /// Writes the image; format is a file extension without the dot ("bmp" gives a 24-bit BMP, anything
        /// else a PNG).
        /// </summary>
        public static void Render(string path, int width, int height, string format)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            if (string.Equals(format, "bmp", StringComparison.OrdinalIgnoreCase))
            {
                File.WriteAllBytes(path, WhiteBmp(width, height));
                return;
            }

            Texture2D image = new Texture2D(width, height);
            Color[] pixels = new Color[width * height];
            Array.Fill(pixels, Color.white);
            image.SetPixels(pixels);
            File.WriteAllBytes(path, image.EncodeToPNG());
        }

        private static byte[] WhiteBmp(int width, int height)
        {
            int rowSize = (width * 3 + 3) & ~3;
            int dataSize = rowSize * height;
            byte[] bmp = new byte[54 + dataSize];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(54).CopyTo(bmp, 10);
            BitConverter.GetBytes(40).CopyTo(bmp, 14);
            BitConverter.GetBytes(width).CopyTo(bmp, 18);
            BitConverter.GetBytes(height).CopyTo(bmp, 22);
            BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
            BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
            BitConverter.GetBytes(dataSize).CopyTo(bmp, 34);
            Array.Fill(bmp, (byte)255, 54, dataSize);
            return bmp;
        }
    }
}
