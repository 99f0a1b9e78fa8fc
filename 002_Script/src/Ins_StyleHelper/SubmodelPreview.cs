/*
 * Maps an item scale to a 0–1 slider position on a base-2 logarithmic scale and back, so equal
 * slider steps multiply the scale by equal factors.
 */
using System;
using UnityEngine;

namespace Ins_StyleHelper
{
    public class SubmodelPreview
    {
        public const float ITEM_SCALE_BASE = 2f;
        public const float ITEM_SCALE_EXPONENT_MIN = -3f;
        public const float ITEM_SCALE_EXPONENT_MAX = 3f;
        public static readonly float ITEM_SCALE_MIN = Mathf.Pow(ITEM_SCALE_BASE, ITEM_SCALE_EXPONENT_MIN);
        public static readonly float ITEM_SCALE_MAX = Mathf.Pow(ITEM_SCALE_BASE, ITEM_SCALE_EXPONENT_MAX);

        /// <summary>
        /// Clamps to [0.125, 8] first. Scale 1 gives log2(1) / 6 + 0.5 = 0.5, and scale 8 gives 3 /
        /// 6 + 0.5 = 1.
        /// </summary>
        public static float CalculateSliderValueFromScale(float scale)
        {
            scale = Mathf.Max(ITEM_SCALE_MIN, Mathf.Min(scale, ITEM_SCALE_MAX));
            return Mathf.Log(scale, ITEM_SCALE_BASE) / (ITEM_SCALE_EXPONENT_MAX - ITEM_SCALE_EXPONENT_MIN) + 0.5f;
        }

        /// <summary>
        /// Slider 0 gives 2^-3 and slider 1 gives 2^3 = 8; inputs outside 0–1 are not clamped.
        /// </summary>
        public static float CalculateScaleFromSliderValue(float sliderValue)
        {
            float num = (sliderValue - 0.5f) * (ITEM_SCALE_EXPONENT_MAX - ITEM_SCALE_EXPONENT_MIN);
            // Rounded to 2 decimals, so 0.125 becomes 0.12 and the round trip is not exact.
            return (float)Math.Round(Mathf.Pow(ITEM_SCALE_BASE, num), 2);
        }
    }
}
