/*
 * Holds one row of the color mapping file: a color's code and name in four numbering schemes,
 * filled by the partner color library.
 */
using UnityEngine;

namespace Studio.DataModel.Info
{
    /// <summary>
    /// Color information in color definition file
    /// </summary>
    public class ColorMappingInfo
    {
        public int blColorId;
        public string blColorName;

        public int studioColorCode;
        public string studioColorName;

        public int lddColorCode;
        public string lddColorName;

        public int ldrawColorCode;
        public string ldrawColorName;
    }
}
