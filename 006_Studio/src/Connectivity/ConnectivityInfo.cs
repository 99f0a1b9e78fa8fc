namespace Studio.Connectivity
{
    /// <summary>
    /// A connection point seen on the screen: the point, its depth from the camera, and whether it
    /// is already taken by another point at the same depth.
    /// </summary>
    public class ConnectivityInfo
    {
        public IConnectivity connectivity;

        public float depth;

        public bool IsConnectingToOther { get; set; }

        public bool IsHollowStudConnectingToBar { get; set; }

        public bool IsHollowStudConnectingToHole { get; set; }
    }
}
