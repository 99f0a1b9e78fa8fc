// Stand-in for UniTask's UniTaskCompletionSource: a UniTask completed by hand (continuations run synchronously).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        readonly TaskCompletionSource m_Source = new TaskCompletionSource();

        public UniTask Task => new UniTask(m_Source.Task);

        public bool TrySetResult() => m_Source.TrySetResult();
        public bool TrySetCanceled(CancellationToken cancellationToken = default) => m_Source.TrySetCanceled(cancellationToken);
        public bool TrySetException(Exception exception) => m_Source.TrySetException(exception);
    }
}
