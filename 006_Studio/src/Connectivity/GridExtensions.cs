using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// The steps of each grid in LDraw units (a stud is 20 across, a plate 8 high) and rounding to
    /// them. Some files call this class Extenstions.
    /// </summary>
    public static class GridExtensions
    {
        public static int UnitValueXZ(this GridType gridType)
        {
            switch (gridType)
            {
                case GridType.Fine: return 4;
                case GridType.MediumFine: return 5;
                case GridType.Medium: case GridType.Medium_Plate: case GridType.LDU_10: return 10;
                case GridType.Coarse: case GridType.LDU_20: return 20;
                case GridType.CoarseX2: return 40;
                case GridType.CoarseX3: return 60;
                case GridType.CoarseX15: return 300;
                case GridType.LDU_Micro40: return 4;
                default: return 1;
            }
        }

        public static int UnitValueY(this GridType gridType)
        {
            switch (gridType)
            {
                case GridType.Fine: case GridType.MediumFine: case GridType.LDU_Micro40: return 4;
                case GridType.Medium: case GridType.Medium_Plate: case GridType.Coarse: case GridType.LDU_10: return 8;
                case GridType.LDU_20: return 24;
                case GridType.CoarseX2: return 16;
                case GridType.CoarseX3: return 24;
                case GridType.CoarseX15: return 120;
                default: return 1;
            }
        }

        /// <summary>
        /// One grid step along X.
        /// </summary>
        public static Vector3 UnitValue(this GridType gridType)
        {
            return new Vector3(gridType.UnitValueXZ(), 0f, 0f);
        }

        public static int RoundToGridUnit(this GridType gridType, float value)
        {
            int unit = gridType.UnitValueXZ();
            return Mathf.RoundToInt(value / unit) * unit;
        }

        public static float RoundToGridUnitY(this GridType gridType, float value)
        {
            int unit = gridType.UnitValueY();
            return Mathf.RoundToInt(value / unit) * unit;
        }

        /// <summary>
        /// X and Z to the grid's step across, Y to its step up.
        /// </summary>
        public static Vector3 RoundToGridUnit(this GridType gridType, Vector3 position)
        {
            return new Vector3(gridType.RoundToGridUnit(position.x), gridType.RoundToGridUnitY(position.y), gridType.RoundToGridUnit(position.z));
        }
    }
}
