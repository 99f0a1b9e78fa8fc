/*
 * Converts lengths between millimeters, inches and pixels, and maps each unit to and from its
 * short label. Each unit has a factor per millimeter, and a conversion divides by the source
 * factor and multiplies by the target factor. The scalar, Vector2 and Vector4 overloads share the
 * same multiplier and rounding rules, applied per component, and any result in pixels is rounded
 * to a whole number.
 */
using System;
using UnityEngine;

namespace Ins_StyleHelper
{
    /// <summary>
    /// Utility class for converting length units used for PreviewTexture dimensions in PageDesign screen.
    /// </summary>
    public class LengthUnit
    {
        public const int DisplayFractionalDigits = 3;

        //
        // Summary:
        //     When switching to pixel units, fractional digits will be clamped to zero.
        public static float PaperSize_PPI = 72f; // Pixel Per Inch. 72 ppi is used for print PDF. Pixel means points in Adobe PDF.

        public static float PointsPerInch = 72f;
        public const float PaperSize_MmToInches = 0.03937008f;

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any value outside the three units.
        /// </summary>
        public static string GetUnitString(LengthUnitT type)
        {
            switch (type)
            {
                case LengthUnitT.Inches:
                    return "in";
                case LengthUnitT.Millimeters:
                    return "mm";
                case LengthUnitT.Pixels:
                    return "px";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Matches "in" and "mm" exactly and case-sensitively; every other string, including "px"
        /// and unknown labels, yields Pixels. A null argument throws NullReferenceException at the
        /// first Equals call.
        /// </summary>
        public static LengthUnitT GetLengthType(string unitString)
        {
            if (unitString.Equals("in"))
            {
                return LengthUnitT.Inches;
            }

            if (unitString.Equals("mm"))
            {
                return LengthUnitT.Millimeters;
            }

            unitString.Equals("px");
            return LengthUnitT.Pixels;
        }

        /// <summary>
        /// Factor per millimeter: inches 0.03937008, pixels 0.03937008 × PaperSize_PPI (about
        /// 2.8346 at 72 ppi); Millimeters and any other value keep 1. PaperSize_PPI is a mutable
        /// static, so changing it changes every later pixel conversion.
        /// </summary>
        private static float GetMultiplier(LengthUnitT type)
        {
            float multiplier = 1f;
            switch (type)
            {
                case LengthUnitT.Inches:
                    multiplier = PaperSize_MmToInches;
                    break;
                case LengthUnitT.Pixels:
                    multiplier = PaperSize_MmToInches * PaperSize_PPI;
                    break;
            }

            return multiplier;
        }

        /// <summary>
        /// Example: inches to millimeters gives 1 / 0.03937008 × 1 ≈ 25.4, and millimeters to
        /// pixels gives 1 / 1 × 2.8346 ≈ 2.8346. Same-unit pairs return exactly 1 with no float
        /// division.
        /// </summary>
        public static float GetMultiplier(LengthUnitT fromType, LengthUnitT toType)
        {
            if (fromType == toType)
            {
                return 1f;
            }

            return 1f / GetMultiplier(fromType) * GetMultiplier(toType);
        }

        /// <summary>
        /// A negative fractionalDigits (the default -1) leaves the value unrounded, and Pixels
        /// overrides any request with zero digits. Example: 10 mm to pixels is 28.346, which rounds
        /// to 28. Math.Round rounds an exact midpoint to the even neighbour.
        /// </summary>
        public static float ConvertUnits(float value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            float multiplier = GetMultiplier(fromType, toType);
            float converted = value * multiplier;
            if (toType == LengthUnitT.Pixels)
            {
                fractionalDigits = 0;
            }

            if (fractionalDigits >= 0)
            {
                converted = (float)Math.Round(converted, fractionalDigits);
            }

            return converted;
        }

        public static float ConvertUnitsFromMiliToPixel(float value, int fractionalDigits = -1)
        {
            return ConvertUnits(value, LengthUnitT.Millimeters, LengthUnitT.Pixels, fractionalDigits);
        }

        /// <summary>
        /// Example: 28 px becomes 28 / 2.8346 ≈ 9.878 mm, so a mm→px→mm round trip keeps the
        /// whole-pixel rounding done on the way in.
        /// </summary>
        public static float ConvertUnitsFromPixelToMili(float value, int fractionalDigits = -1)
        {
            return ConvertUnits(value, LengthUnitT.Pixels, LengthUnitT.Millimeters, fractionalDigits);
        }

        public static Vector2 ConvertUnits(Vector2 value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            float multiplier = GetMultiplier(fromType, toType);
            float x = value.x * multiplier;
            float y = value.y * multiplier;
            if (toType == LengthUnitT.Pixels)
            {
                fractionalDigits = 0;
            }

            if (fractionalDigits >= 0)
            {
                x = (float)Math.Round(x, fractionalDigits);
                y = (float)Math.Round(y, fractionalDigits);
            }

            return new Vector2(x, y);
        }

        public static Vector4 ConvertUnits(Vector4 value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            float multiplier = GetMultiplier(fromType, toType);
            float x = value.x * multiplier;
            float y = value.y * multiplier;
            float z = value.z * multiplier;
            float w = value.w * multiplier;
            if (toType == LengthUnitT.Pixels)
            {
                fractionalDigits = 0;
            }

            if (fractionalDigits >= 0)
            {
                x = (float)Math.Round(x, fractionalDigits);
                y = (float)Math.Round(y, fractionalDigits);
                z = (float)Math.Round(z, fractionalDigits);
                w = (float)Math.Round(w, fractionalDigits);
            }

            return new Vector4(x, y, z, w);
        }
    }
}
