using Unity.Profiling;

namespace Script.Profiling
{
    /// <summary>
    /// Profiler markers shared by several classes.
    /// </summary>
    public static class SharedProfilerMarkers
    {
        public static readonly ProfilerMarker DebugLogMarker = new ProfilerMarker("Debug.Log");

        public static readonly ProfilerMarker FileIOMarker = new ProfilerMarker("File IO");
    }
}
