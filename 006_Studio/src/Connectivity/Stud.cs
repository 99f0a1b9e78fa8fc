using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A stud connection with its grid of cells. The connectivity file format read here holds no
    /// grid, so a stud read from it gets a grid with itself as the one cell.
    /// </summary>
    public class Stud : Connectivity
    {
        public Stud()
            : this(Matrix4x4.identity)
        {
        }

        public Stud(Matrix4x4 transformMatrix)
            : base(PhysicalT.Stud, transformMatrix)
        {
            MatrixItems = MatrixItem.SingleCellGrid(this);
        }

        public MatrixItem[,] MatrixItems { get; set; }

        protected override Connectivity Copy()
        {
            var copied = new Stud(TransformMatrix) { ParentPart = ParentPart, OriginalParentPart = OriginalParentPart };
            copied.MatrixItems = MatrixItem.CopyGrid(MatrixItems, copied);
            return copied;
        }
    }
}
