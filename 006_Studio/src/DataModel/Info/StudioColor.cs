using System;
using System.Globalization;

namespace Studio.DataModel.Info
{
    /// <summary>
    /// One colour of the palette with its codes in each catalogue. A direct colour, written in LDraw as
    /// "0x2RRGGBB", has a negative code: -1 minus the RGB value.
    /// </summary>
    public class StudioColor
    {
        public int ColorCode;

        public int BLColorID;

        public int LDrawColorCode;

        public int LDDColorCode;

        public string ColorName;

        public RGBColor RGBColor;

        public float[] RGBValue = new float[3];

        public float Alpha = 1f;

        public bool IsShowOnColorPalette;

        public string CategoryName;

        public int CategoryIndex;

        public int ColorGroupIndex = -1;

        /// <summary>
        /// A legacy colour: no longer in the official portfolio.
        /// </summary>
        public bool IsCustomColor;

        /// <summary>
        /// The material, from the category index.
        /// </summary>
        public ColorType ColorType => (ColorType)CategoryIndex;

        /// <summary>
        /// Perceived lightness from 0 (black) to 1 (white).
        /// </summary>
        public float Brightness => 0.299f * RGBValue[0] + 0.587f * RGBValue[1] + 0.114f * RGBValue[2];

        public bool IsInColorFamily(StudioColorFamily family)
        {
            return family == StudioColorFamily.All || ColorGroupIndex == (int)family;
        }

        public void SetRGBByFloatArray(float[] rgb, bool updateRGBColor)
        {
            RGBValue = new float[] { rgb[0], rgb[1], rgb[2] };
            if (updateRGBColor)
            {
                RGBColor = new RGBColor(rgb[0], rgb[1], rgb[2]);
            }
        }

        public string toRGBHexString(bool withSharp, bool withAlpha)
        {
            string text = ToByte(RGBValue[0]).ToString("X2") + ToByte(RGBValue[1]).ToString("X2") + ToByte(RGBValue[2]).ToString("X2");
            if (withAlpha)
            {
                text += ToByte(Alpha).ToString("X2");
            }
            return withSharp ? "#" + text : text;
        }

        /// <summary>
        /// Reads a decimal LDraw code, or a direct colour "0x2RRGGBB" as a negative code.
        /// </summary>
        public static int parseColorCodeFromString(string text)
        {
            if (text.StartsWith("0x2", StringComparison.OrdinalIgnoreCase) && text.Length == 9)
            {
                return -1 - int.Parse(text.Substring(3), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return int.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The colour a negative direct-colour code stands for.
        /// </summary>
        public static StudioColor FromDirectColorCode(int code)
        {
            int rgb = -1 - code;
            StudioColor color = new StudioColor
            {
                ColorCode = code,
                LDrawColorCode = code,
                ColorName = "0x2" + rgb.ToString("X6"),
            };
            color.SetRGBByFloatArray(new float[] { ((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f }, true);
            return color;
        }

        private static int ToByte(float value)
        {
            return Math.Clamp((int)Math.Round(value * 255f), 0, 255);
        }
    }
}
