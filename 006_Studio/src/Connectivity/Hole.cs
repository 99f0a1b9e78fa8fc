using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A hole connection with its grid of cells. The connectivity file format read here holds no
    /// grid, so a hole read from it gets a grid with itself as the one cell.
    /// </summary>
    public class Hole : Connectivity
    {
        public Hole()
            : this(Matrix4x4.identity)
        {
        }

        public Hole(Matrix4x4 transformMatrix)
            : base(PhysicalT.Hole, transformMatrix)
        {
            MatrixItems = MatrixItem.SingleCellGrid(this);
        }

        public MatrixItem[,] MatrixItems { get; set; }

        protected override Connectivity Copy()
        {
            var copied = new Hole(TransformMatrix) { ParentPart = ParentPart, OriginalParentPart = OriginalParentPart };
            copied.MatrixItems = MatrixItem.CopyGrid(MatrixItems, copied);
            return copied;
        }
    }
}
