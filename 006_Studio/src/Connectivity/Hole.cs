using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A hole connection with its grid of cells. The connectivity file format read here holds no
    /// grid, so a hole read from it has an empty one.
    /// </summary>
    public class Hole : Connectivity
    {
        public Hole(Matrix4x4 transformMatrix)
            : base(PhysicalT.Hole, transformMatrix)
        {
        }

        public MatrixItem[,] MatrixItems { get; set; } = new MatrixItem[0, 0];

        protected override Connectivity Copy()
        {
            return new Hole(TransformMatrix) { ParentPart = ParentPart, OriginalParentPart = OriginalParentPart, MatrixItems = MatrixItems };
        }
    }
}
