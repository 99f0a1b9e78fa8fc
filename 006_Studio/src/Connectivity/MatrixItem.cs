using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// One cell of a stud or hole grid, itself a connection point. Cells lie half a stud (10 LDraw
    /// units) apart in the grid's X-Z plane; cell (1, 1) is at the owning stud's or hole's own point.
    /// Altitude -1 or 0 marks a cell with no connection; OccupiedArea 4 is a whole stud.
    /// </summary>
    public class MatrixItem : Connectivity
    {
        private const float k_CellSize = 10f;

        public MatrixItem()
            : base(PhysicalT.Stud, Matrix4x4.identity)
        {
        }

        public MatrixItem(Connectivity owner)
            : base(owner.ConnType, Matrix4x4.identity)
        {
            Owner = owner;
        }

        public int Altitude { get; set; }

        public int OccupiedArea { get; set; }

        public int OriginalOccupiedArea { get; set; }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }

        public Connectivity Owner { get; set; }

        public Vector3 LocalPosition => new Vector3((ColumnIndex - 1) * k_CellSize, 0f, (RowIndex - 1) * k_CellSize);

        public override LDrawPart ParentPart
        {
            get => Owner != null ? Owner.ParentPart : base.ParentPart;
            set => base.ParentPart = value;
        }

        public override LDrawPart OriginalParentPart
        {
            get => Owner != null ? Owner.OriginalParentPart : base.OriginalParentPart;
            set => base.OriginalParentPart = value;
        }

        protected override Matrix4x4 LocalMatrix =>
            (Owner != null ? Owner.TransformMatrix : Matrix4x4.identity) * Matrix4x4.TRS(LocalPosition, Quaternion.identity, Vector3.one);

        public void updateMatrixOrientationInfo(Matrix4x4 partTransform)
        {
            updateConnectivityOrientationInfo(partTransform);
        }

        /// <summary>
        /// The grid of a stud or hole read from a connectivity file, which holds no grid: 3 x 3 cells
        /// with the connection itself, a whole stud, in the middle.
        /// </summary>
        internal static MatrixItem[,] SingleCellGrid(Connectivity owner)
        {
            var grid = new MatrixItem[3, 3];
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    bool centre = row == 1 && column == 1;
                    grid[row, column] = new MatrixItem(owner)
                    {
                        RowIndex = row,
                        ColumnIndex = column,
                        Altitude = centre ? 1 : 0,
                        OccupiedArea = centre ? 4 : 0,
                        OriginalOccupiedArea = centre ? 4 : 0,
                    };
                }
            }
            return grid;
        }

        /// <summary>
        /// The same cells, owned by another stud or hole.
        /// </summary>
        internal static MatrixItem[,] CopyGrid(MatrixItem[,] grid, Connectivity owner)
        {
            var copied = new MatrixItem[grid.GetLength(0), grid.GetLength(1)];
            for (int row = 0; row < grid.GetLength(0); row++)
            {
                for (int column = 0; column < grid.GetLength(1); column++)
                {
                    MatrixItem item = grid[row, column];
                    copied[row, column] = new MatrixItem(owner)
                    {
                        RowIndex = item.RowIndex,
                        ColumnIndex = item.ColumnIndex,
                        Altitude = item.Altitude,
                        OccupiedArea = item.OccupiedArea,
                        OriginalOccupiedArea = item.OriginalOccupiedArea,
                    };
                }
            }
            return copied;
        }

        protected override Connectivity Copy()
        {
            MatrixItem copied = Owner != null ? new MatrixItem(Owner) : new MatrixItem();
            copied.RowIndex = RowIndex;
            copied.ColumnIndex = ColumnIndex;
            copied.Altitude = Altitude;
            copied.OccupiedArea = OccupiedArea;
            copied.OriginalOccupiedArea = OriginalOccupiedArea;
            return copied;
        }
    }
}
