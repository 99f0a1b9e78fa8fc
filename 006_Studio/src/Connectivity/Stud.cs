using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A stud connection with its grid of cells. The connectivity file format read here holds no
    /// grid, so a stud read from it has an empty one.
    /// </summary>
    public class Stud : Connectivity
    {
        public Stud(Matrix4x4 transformMatrix)
            : base(PhysicalT.Stud, transformMatrix)
        {
        }

        public MatrixItem[,] MatrixItems { get; set; } = new MatrixItem[0, 0];

        protected override Connectivity Copy()
        {
            return new Stud(TransformMatrix) { ParentPart = ParentPart, OriginalParentPart = OriginalParentPart, MatrixItems = MatrixItems };
        }
    }
}
