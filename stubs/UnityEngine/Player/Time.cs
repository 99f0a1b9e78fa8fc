// Stand-in for the engine's Time: frame timing advanced by the stand-in player loop once per frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrameStart = -1;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        const float MaximumDeltaTime = 1f / 3f;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        internal static double RealtimeSecondsStandIn => s_Clock.Elapsed.TotalSeconds;

        // Called by the player loop at the start of each frame.
        internal static void BeginFrameStandIn()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            float unscaled = s_LastFrameStart < 0 ? 0f : (float)(now - s_LastFrameStart);
            s_LastFrameStart = now;
            if (unscaled > MaximumDeltaTime) unscaled = MaximumDeltaTime;
            frameCount++;
            unscaledDeltaTime = unscaled;
            unscaledTime += unscaled;
            deltaTime = unscaled * timeScale;
            time += deltaTime;
        }
    }
}
