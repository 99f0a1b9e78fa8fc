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
        protected Dictionary<int, StudioColor> m_ldrawColorTableByCode = new Dictionary<int, StudioColor>();

        protected Dictionary<int, Color> m_colorTableByCode = new Dictionary<int, Color>();

        protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDD = new Dictionary<int, ColorMappingInfo>();

        protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromBL = new Dictionary<int, ColorMappingInfo>();

        protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromLDraw = new Dictionary<int, ColorMappingInfo>();

        protected Dictionary<int, ColorMappingInfo> m_colorMappingMapFromStudio = new Dictionary<int, ColorMappingInfo>();

        protected Dictionary<int, List<StudioColor>> m_colorFamilyByGroupIndex = new Dictionary<int, List<StudioColor>>();

        public bool IsLoaded { get; protected set; }

        public string CachedCustomColorDefinitionFilePath { get; protected set; }

        public StudioColor GetStudioColorForLDrawCode(int ldrawColorCode)
        {
            if (m_ldrawColorTableByCode.TryGetValue(ldrawColorCode, out StudioColor color))
            {
                return color;
            }
            return ldrawColorCode < 0 ? StudioColor.FromDirectColorCode(ldrawColorCode) : null;
        }

        public Color GetColorForLDrawCode(int ldrawColorCode)
        {
            if (m_colorTableByCode.TryGetValue(ldrawColorCode, out Color color))
            {
                return color;
            }
            if (ldrawColorCode < 0)
            {
                float[] rgb = StudioColor.FromDirectColorCode(ldrawColorCode).RGBValue;
                return new Color(rgb[0], rgb[1], rgb[2], 1f);
            }
            return Color.white;
        }

        public int GetBLColorIdFromLDrawId(int ldrawColorCode)
        {
            return m_colorMappingMapFromLDraw.TryGetValue(ldrawColorCode, out ColorMappingInfo info) ? info.blColorId : 0;
        }

        /// <summary>
        /// Groups the loaded colours by their colour-group index.
        /// </summary>
        protected void GenerateColorFamily()
        {
            m_colorFamilyByGroupIndex.Clear();
            foreach (StudioColor color in m_ldrawColorTableByCode.Values)
            {
                if (!m_colorFamilyByGroupIndex.TryGetValue(color.ColorGroupIndex, out List<StudioColor> family))
                {
                    family = new List<StudioColor>();
                    m_colorFamilyByGroupIndex.Add(color.ColorGroupIndex, family);
                }
                family.Add(color);
            }
        }

        public abstract bool LoadCustomColorDefinitionFromUserLocalPaths();
    }
}
