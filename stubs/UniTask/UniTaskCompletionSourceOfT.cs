// Stand-in for UniTask's UniTaskCompletionSource<T>: a UniTask<T> completed by hand (continuations run synchronously).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource<T>
    {
        readonly TaskCompletionSource<T> m_Source = new TaskCompletionSource<T>();

        public UniTask<T> Task => new UniTask<T>(m_Source.Task);

        public bool TrySetResult(T result) => m_Source.TrySetResult(result);
        public bool TrySetCanceled(CancellationToken cancellationToken = default) => m_Source.TrySetCanceled(cancellationToken);
        public bool TrySetException(Exception exception) => m_Source.TrySetException(exception);
    }
}
