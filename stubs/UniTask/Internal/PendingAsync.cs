// Stand-in machinery (no UniTask counterpart): counts async UniTask methods that have started and not finished,
// so the stand-in player loop can tell when nothing is left to do.
using System.Threading;

namespace Cysharp.Threading.Tasks.Internal
{
    internal static class PendingAsync
    {
        static int s_Count;

        internal static int Count => Volatile.Read(ref s_Count);

        internal static T Started<T>(T builder)
        {
            Interlocked.Increment(ref s_Count);
            return builder;
        }

        internal static void Finished() => Interlocked.Decrement(ref s_Count);
    }
}
