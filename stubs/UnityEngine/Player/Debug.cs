// Stand-in for the engine's Debug: writes log lines to standard output (warnings, errors and exceptions prefixed).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Gate = new object();

        /// <summary>
        /// Always true in the stub; in Unity it is false in release player builds.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write("", message);
        /// <summary>
        /// Every context argument is ignored here; Unity uses it to link the log entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));

        public static void Assert(bool condition)
        {
            if (!condition) Write("", "Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write("Assertion failed: ", message);
        }

        static void Write(string prefix, object message)
        {
            var text = prefix + (message is Exception e ? e.ToString() : message?.ToString() ?? "Null");
            lock (s_Gate) Console.Out.WriteLine(text);
        }
    }
}
