// Stand-in for UniTask's SwitchToMainThread awaitable: the code after the await runs on the player-loop thread
// (at once when already there, or when no player loop is running).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly struct SwitchToMainThreadAwaitable
    {
        readonly CancellationToken m_CancellationToken;

        internal SwitchToMainThreadAwaitable(CancellationToken cancellationToken)
        {
            m_CancellationToken = cancellationToken;
        }

        public Awaiter GetAwaiter() => new Awaiter(m_CancellationToken);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly CancellationToken m_CancellationToken;

            internal Awaiter(CancellationToken cancellationToken)
            {
                m_CancellationToken = cancellationToken;
            }

            public bool IsCompleted => !PlayerLoopStandIn.IsActive || PlayerLoopStandIn.IsLoopThread;
            public void GetResult() => m_CancellationToken.ThrowIfCancellationRequested();
            public void OnCompleted(Action continuation) => PlayerLoopStandIn.Context.Post(s => ((Action)s)(), continuation);
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }
}
