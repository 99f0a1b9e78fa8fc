using System.Collections.Generic;
using UnityEngine;

namespace Studio.DataModel.LDraw
{
    /// <summary>
    /// The header fields of an LDraw model: names, author, the flexible part's control points and the
    /// brick count.
    /// </summary>
    public class LDrawModelHeader
    {
        public string FileName { get; set; }

        public string ModelName { get; set; }

        public string Author { get; set; }

        public string Description { get; set; }

        public string OriginalFileName { get; set; }

        public bool IsModelForGeneratedMesh { get; set; }

        public List<Vector3> FlexiblePartControlPointPositions { get; set; }

        public HashSet<int> FlexiblePartLockedPoints { get; set; }

        public float FlexiblePartUnitLength { get; set; }

        public int TotalBrickCount { get; set; }

        public string CustomBLItemNo { get; set; }
    }
}
