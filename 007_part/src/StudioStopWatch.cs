using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Numbered stopwatches for timing work: Reset starts a slot again, Check logs the time since then.
/// </summary>
public static class StudioStopWatch
{
    private static readonly Dictionary<int, Stopwatch> s_watches = new Dictionary<int, Stopwatch>();

    /// <summary>
    /// Starts the slot from zero; printLog also logs that it started.
    /// </summary>
    public static void Reset(int slot, bool printLog)
    {
        lock (s_watches)
        {
            s_watches[slot] = Stopwatch.StartNew();
        }

        if (printLog)
        {
            UnityEngine.Debug.Log("StopWatch " + slot + " reset");
        }
    }

    /// <summary>
    /// Logs the message with the milliseconds since the slot's Reset when they reach minMilliseconds; returns them.
    /// </summary>
    public static long Check(int slot, string message, long minMilliseconds)
    {
        long elapsed;
        lock (s_watches)
        {
            elapsed = s_watches.TryGetValue(slot, out var watch) ? watch.ElapsedMilliseconds : 0L;
        }

        if (elapsed >= minMilliseconds)
        {
            UnityEngine.Debug.Log(message + " (" + elapsed + " ms)");
        }

        return elapsed;
    }
}
