/*
 * Holds colour tables that subclasses fill and answers lookups on them. It maps LDraw codes to
 * StudioColor or Unity Color, and LDD and BL ids to LDraw codes. It also finds the nearest code
 * for a colour, by plain RGB distance or in CIE L*a*b*. Negative LDraw codes missing from the
 * tables are turned into direct colours by StudioColor.FromDirectColorCode. GenerateColorFamily
 * has to run after the LDraw table is filled, because the family lists are new lists built from
 * it. GetAppColor checks this instance's override map before falling back to the built-in
 * defaults.
 */
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.Supports
{
    /// <summary>
    /// Colour tables keyed by LDraw code and the code mappings between catalogues; subclasses fill them.
    /// </summary>
    public abstract class BaseColorLibrary : IColorLibrary
    {
        /// <summary>
        /// LDraw code to StudioColor. GetStudioColorForLDrawCode reads it, and the family lists are
        /// built from it.
        /// </summary>
        protected Dictionary<int, StudioColor> m_ldrawColorTableByCode = new Dictionary<int, StudioColor>();

        /// <summary>
        /// LDraw code to Unity Color. GetColorForLDrawCode reads it, and the RGB nearest-colour
        /// search walks it.
        /// </summary>
        protected Dictionary<int, Color> m_colorTableByCode = new Dictionary<int, Color>();

        /// <summary>
        /// Keyed by LDD colour id; GetLDrawColorCodeFromLDDId reads ldrawColorCode from the entry.
        /// </summary>
        protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDD = new Dictionary<int, ColorMappingInfo>();

        /// <summary>
        /// Keyed by BL colour id; GetLDrawColorCodeFromBLId reads ldrawColorCode from the entry.
        /// </summary>
        protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromBL = new Dictionary<int, ColorMappingInfo>();

        /// <summary>
        /// Keyed by LDraw code; GetBLColorIdFromLDrawId reads blColorId from the entry.
        /// </summary>
        protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDraw = new Dictionary<int, ColorMappingInfo>();

        protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromStudio = new Dictionary<int, ColorMappingInfo>();

        /// <summary>
        /// Rebuilt by GenerateColorFamily. Every group index that occurs gets a list here,
        /// including indexes StudioColorFamily does not define.
        /// </summary>
        protected Dictionary<int, List<StudioColor>> m_colorFamilyByGroupIndex = new Dictionary<int, List<StudioColor>>();

        public Dictionary<StudioColorFamily, List<StudioColor>> ColorFamilyDic { get; } = new Dictionary<StudioColorFamily, List<StudioColor>>();

        public bool IsLoaded { get; protected set; }

        public string CachedCustomColorDefinitionFilePath { get; protected set; }

        /// <summary>
        /// Filled by SetAppColorOverride. An entry beats every default in GetAppColor and stays
        /// until it is replaced.
        /// </summary>
        private readonly Dictionary<AppColor, Color> m_appColorOverrides = new Dictionary<AppColor, Color>();

        /// <summary>
        /// Without an override: white markers (yellow when on) and the outline colours of outlines shown.
        /// </summary>
        public Color GetAppColor(AppColor appColor)
        {
            if (m_appColorOverrides.TryGetValue(appColor, out Color color))
            {
                return color;
            }
            switch (appColor)
            {
                case AppColor.Normal_on:
                    return Color.yellow;
                case AppColor.Key_Color_Outline_Normal:
                    return new Color(0.1f, 0.1f, 0.1f, 0.35f);
                case AppColor.Key_Color_Outline_BlackBrick:
                    return new Color(0.2f, 0.2f, 0.2f, 0.35f);
                case AppColor.Key_Color_Outline_Transparent:
                    return new Color(0f, 0f, 0f, 0.05f);
                default:
                    return Color.white;
            }
        }

        public void SetAppColorOverride(AppColor appColor, Color color)
        {
            m_appColorOverrides[appColor] = color;
        }

        public StudioColor GetStudioColorForLDrawCode(int ldrawColorCode)
        {
            if (m_ldrawColorTableByCode.TryGetValue(ldrawColorCode, out StudioColor color))
            {
                return color;
            }
            // An unlisted negative code is read as a direct colour code. An unlisted code of zero
            // or more gives null.
            return ldrawColorCode < 0 ? StudioColor.FromDirectColorCode(ldrawColorCode) : null;
        }

        public Color GetColorForLDrawCode(int ldrawColorCode)
        {
            if (m_colorTableByCode.TryGetValue(ldrawColorCode, out Color color))
            {
                return color;
            }
            // The direct colour is built with alpha 1. An unlisted code of zero or more falls back
            // to white.
            if (ldrawColorCode < 0)
            {
                float[] rgb = StudioColor.FromDirectColorCode(ldrawColorCode).RGBValue;
                return new Color(rgb[0], rgb[1], rgb[2], 1f);
            }
            return Color.white;
        }

        public int GetBLColorIdFromLDrawId(int ldrawColorCode)
        {
            // An unmapped code gives 0 here, whereas the lookups that return LDraw codes give -1.
            return m_colorMappingMapFromLDraw.TryGetValue(ldrawColorCode, out ColorMappingInfo info) ? info.blColorId : 0;
        }

        public int GetLDrawCodeForColor(Color color)
        {
            // An empty table gives 16. Distance is squared RGB and ignores alpha. Because the
            // comparison is strict, a tie keeps the first entry met in dictionary order.
            int nearest = 16;
            float nearestDistance = float.MaxValue;
            foreach (KeyValuePair<int, Color> pair in m_colorTableByCode)
            {
                float dr = pair.Value.r - color.r, dg = pair.Value.g - color.g, db = pair.Value.b - color.b;
                float distance = dr * dr + dg * dg + db * db;
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = pair.Key;
                }
            }
            return nearest;
        }

        public int GetLDrawColorCodeFromLDDId(int lddColorId)
        {
            return m_colorMappingMapFromLDD.TryGetValue(lddColorId, out ColorMappingInfo info) ? info.ldrawColorCode : -1;
        }

        public int GetLDrawColorCodeFromBLId(int blColorId)
        {
            return m_colorMappingMapFromBL.TryGetValue(blColorId, out ColorMappingInfo info) ? info.ldrawColorCode : -1;
        }

        public int GetSimilarColorCodeForColor_CIE(Color color, bool compareAlpha, List<int> candidateColorCodes)
        {
            // An empty candidate list gives -1. Each candidate is measured through
            // GetColorForLDrawCode, so an unknown code of zero or more is compared as white.
            int best = -1;
            float bestDistance = float.MaxValue;
            Vector3 lab = ToLab(color);
            foreach (int code in candidateColorCodes)
            {
                Color candidate = GetColorForLDrawCode(code);
                float distance = (ToLab(candidate) - lab).sqrMagnitude;
                if (compareAlpha)
                {
                    // The alpha difference is scaled by 100 to match L*, which runs from 0 to 100.
                    // For example, alphas 1 and 0.5 add 50² = 2500 to the squared distance.
                    float alpha = (candidate.a - color.a) * 100f;
                    distance += alpha * alpha;
                }
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = code;
                }
            }
            return best;
        }

        /// <summary>
        /// sRGB to CIE L*a*b* (D65 white).
        /// </summary>
        private static Vector3 ToLab(Color color)
        {
            // Example: white (1,1,1) stays 1 after linearising, so x≈1, y=1 and z≈1. Each f is
            // then 1, which gives Lab (100, 0, 0).
            float r = Linear(color.r), g = Linear(color.g), b = Linear(color.b);
            float x = (0.4124f * r + 0.3576f * g + 0.1805f * b) / 0.95047f;
            float y = 0.2126f * r + 0.7152f * g + 0.0722f * b;
            float z = (0.0193f * r + 0.1192f * g + 0.9505f * b) / 1.08883f;
            float fx = LabF(x), fy = LabF(y), fz = LabF(z);
            return new Vector3(116f * fy - 16f, 500f * (fx - fy), 200f * (fy - fz));
        }

        private static float Linear(float c)
        {
            // Undoes the sRGB transfer curve, which is linear up to 0.04045 and a 2.4 power above.
            // For example, 0.5 becomes about 0.214.
            return c <= 0.04045f ? c / 12.92f : (float)System.Math.Pow((c + 0.055f) / 1.055f, 2.4);
        }

        private static float LabF(float t)
        {
            // Uses a cube root above 0.008856 and a straight line below it, avoiding the cube
            // root's infinite slope at 0. At t=0 the result is 16/116, which makes L* exactly 0.
            return t > 0.008856f ? (float)System.Math.Pow(t, 1.0 / 3.0) : 7.787f * t + 16f / 116f;
        }

        /// <summary>
        /// Groups the loaded colours by their colour-group index.
        /// </summary>
        protected void GenerateColorFamily()
        {
            // Both maps are cleared first, so calling this again after a reload does not double
            // the lists.
            m_colorFamilyByGroupIndex.Clear();
            ColorFamilyDic.Clear();
            // AllColors holds every loaded colour, in the table's enumeration order.
            ColorFamilyDic[StudioColorFamily.AllColors] = new List<StudioColor>(m_ldrawColorTableByCode.Values);
            foreach (StudioColor color in m_ldrawColorTableByCode.Values)
            {
                if (!m_colorFamilyByGroupIndex.TryGetValue(color.ColorGroupIndex, out List<StudioColor> family))
                {
                    family = new List<StudioColor>();
                    m_colorFamilyByGroupIndex.Add(color.ColorGroupIndex, family);
                }
                family.Add(color);
                // Only group indexes that StudioColorFamily defines reach ColorFamilyDic; all
                // others are kept only in the index map.
                if (System.Enum.IsDefined(typeof(StudioColorFamily), color.ColorGroupIndex))
                {
                    var key = (StudioColorFamily)color.ColorGroupIndex;
                    if (!ColorFamilyDic.TryGetValue(key, out List<StudioColor> familyColors))
                    {
                        familyColors = new List<StudioColor>();
                        ColorFamilyDic.Add(key, familyColors);
                    }
                    familyColors.Add(color);
                }
            }
        }

        public abstract bool LoadCustomColorDefinitionFromUserLocalPaths();
    }
}
