namespace Studio.Connectivity
{
    /// <summary>
    /// One cell of a stud or hole grid.
    /// </summary>
    public class MatrixItem
    {
    }
}
