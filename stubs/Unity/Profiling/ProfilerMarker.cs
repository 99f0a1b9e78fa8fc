// Stand-in for Unity.Profiling.ProfilerMarker: a named marker whose scopes do nothing (no profiler here).
using System;

namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public AutoScope Auto()
        {
            return default;
        }

        public readonly struct AutoScope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
