// Stand-in for the engine's ColorUtility (real maths, no rendering).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        private static readonly Dictionary<string, string> s_Named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", "FF0000" },
            { "cyan", "00FFFF" },
            { "blue", "0000FF" },
            { "darkblue", "0000A0" },
            { "lightblue", "ADD8E6" },
            { "purple", "800080" },
            { "yellow", "FFFF00" },
            { "lime", "00FF00" },
            { "fuchsia", "FF00FF" },
            { "white", "FFFFFF" },
            { "silver", "C0C0C0" },
            { "grey", "808080" },
            { "gray", "808080" },
            { "black", "000000" },
            { "orange", "FFA500" },
            { "brown", "A52A2A" },
            { "maroon", "800000" },
            { "green", "008000" },
            { "olive", "808000" },
            { "navy", "000080" },
            { "teal", "008080" },
            { "aqua", "00FFFF" },
            { "magenta", "FF00FF" },
        };

        // Accepts #RGB, #RRGGBB, #RGBA, #RRGGBBAA and the common colour names; alpha defaults to 1.
        // On failure it returns false and gives opaque black.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;

            string hex;
            if (htmlString[0] == '#')
            {
                hex = htmlString.Substring(1);
            }
            else if (!s_Named.TryGetValue(htmlString, out hex))
            {
                return false;
            }

            byte r, g, b, a = 255;
            switch (hex.Length)
            {
                case 3:
                case 4:
                    if (!TryNibble(hex[0], out r) || !TryNibble(hex[1], out g) || !TryNibble(hex[2], out b)) return false;
                    if (hex.Length == 4 && !TryNibble(hex[3], out a)) return false;
                    r = (byte)(r * 17);
                    g = (byte)(g * 17);
                    b = (byte)(b * 17);
                    if (hex.Length == 4) a = (byte)(a * 17);
                    break;
                case 6:
                case 8:
                    if (!TryByte(hex, 0, out r) || !TryByte(hex, 2, out g) || !TryByte(hex, 4, out b)) return false;
                    if (hex.Length == 8 && !TryByte(hex, 6, out a)) return false;
                    break;
                default:
                    return false;
            }

            color = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
            return true;
        }

        private static bool TryNibble(char c, out byte value)
        {
            value = 0;
            if (!byte.TryParse(c.ToString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out byte v)) return false;
            value = v;
            return true;
        }

        private static bool TryByte(string hex, int start, out byte value)
        {
            return byte.TryParse(hex.AsSpan(start, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }
    }
}
