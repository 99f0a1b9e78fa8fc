namespace Studio.Connectivity
{
    /// <summary>
    /// One cell of a stud or hole grid; Altitude -1 or 0 marks a cell with no connection.
    /// </summary>
    public class MatrixItem
    {
        public int Altitude { get; set; }

        public Connectivity Owner { get; set; }

        public void updateConnectivityOrientationInfo()
        {
            Owner?.updateConnectivityOrientationInfo();
        }
    }
}
