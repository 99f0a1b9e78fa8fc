namespace Studio.Connectivity
{
    /// <summary>
    /// A candidate snap: a point of the dragged parts, a point it could join and their distance on
    /// the screen.
    /// </summary>
    public class ConnectivityTestCase
    {
        public ConnectivityInfo connInfoFrom;

        public ConnectivityInfo connInfoTo;

        public float ScreenDistance { get; set; }
    }
}
