using Unity.Mathematics;

namespace Studio.Connectivity.Extension.Connectivity
{
    /// <summary>
    /// One sample point of a connectivity on the screen, exact and rounded to the grid.
    /// </summary>
    public struct NativeConnectivitySampleInfo
    {
        public NativeConnectivitySampleInfo(NativeConnectivityInfo connectivity)
        {
            Connectivity = connectivity;
            ScreenPosition = default;
            ScreenPositionRounded = default;
        }

        public NativeConnectivityInfo Connectivity { get; }

        public float4 ScreenPosition { get; set; }

        public int2 ScreenPositionRounded { get; set; }
    }
}
