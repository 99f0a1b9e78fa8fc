// Stand-in for the engine's ImageConversion: LoadImage reads an 8-bit, non-interlaced PNG into a Texture2D.
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace UnityEngine
{
    public static class ImageConversion
    {
        // Returns false (texture unchanged) for data that is not such a PNG.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            try
            {
                if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
                int width = 0, height = 0, colorType = 0, pos = 8;
                var idat = new MemoryStream();
                while (pos + 8 <= data.Length)
                {
                    int length = BigEndian(data, pos);
                    string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                    if (type == "IHDR")
                    {
                        width = BigEndian(data, pos + 8);
                        height = BigEndian(data, pos + 12);
                        colorType = data[pos + 17];
                        if (data[pos + 16] != 8 || data[pos + 20] != 0 || colorType == 3) return false;
                    }
                    else if (type == "IDAT") idat.Write(data, pos + 8, length);
                    else if (type == "IEND") break;
                    pos += length + 12;
                }
                int channels = colorType switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
                if (channels == 0 || width <= 0 || height <= 0) return false;
                idat.Position = 0;
                var raw = new MemoryStream();
                using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
                byte[] bytes = raw.ToArray();
                int stride = width * channels;
                var previous = new byte[stride];
                var pixels = new Color[width * height];
                for (int y = 0; y < height; y++)
                {
                    int start = y * (stride + 1);
                    byte filter = bytes[start];
                    var line = new byte[stride];
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= channels ? line[i - channels] : 0, b = previous[i], c = i >= channels ? previous[i - channels] : 0;
                        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        int predictor = filter switch
                        {
                            1 => a, 2 => b, 3 => (a + b) / 2,
                            4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c,
                            _ => 0
                        };
                        line[i] = (byte)(bytes[start + 1 + i] + predictor);
                    }
                    for (int x = 0; x < width; x++)
                    {
                        int o = x * channels;
                        float r = line[o] / 255f, g = channels >= 3 ? line[o + 1] / 255f : r, bl = channels >= 3 ? line[o + 2] / 255f : r;
                        float al = channels == 4 ? line[o + 3] / 255f : channels == 2 ? line[o + 1] / 255f : 1f;
                        pixels[(height - 1 - y) * width + x] = new Color(r, g, bl, al);
                    }
                    previous = line;
                }
                // The texture takes the image's size: its pixel array (the Texture2D stand-in's own field) is replaced.
                var field = typeof(Texture2D).GetField("m_Pixels", BindingFlags.NonPublic | BindingFlags.Instance);
                if (field == null) return false;
                tex.width = width;
                tex.height = height;
                field.SetValue(tex, pixels);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
    }
}
