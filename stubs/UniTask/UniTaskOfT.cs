// Stand-in for UniTask's UniTask<T>: an awaitable struct over a Task<T> (default = completed with default(T)).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> m_Task;

        internal UniTask(Task<T> task)
        {
            m_Task = task;
        }

        internal Task<T> TaskStandIn => m_Task ?? Task.FromResult(default(T));

        public UniTaskStatus Status => UniTask.StatusOf(m_Task);

        public Awaiter GetAwaiter() => new Awaiter(TaskStandIn);

        public static implicit operator UniTask(UniTask<T> task) => new UniTask(task.m_Task);

        public override string ToString() => "(" + Status + ")";

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly TaskAwaiter<T> m_Awaiter;

            internal Awaiter(Task<T> task)
            {
                m_Awaiter = task.GetAwaiter();
            }

            public bool IsCompleted => m_Awaiter.IsCompleted;
            public T GetResult() => m_Awaiter.GetResult();
            /// <summary>
            /// Continuations resume through TaskAwaiter, which captures the current
            /// SynchronizationContext; UniTask's own awaiter captures none.
            /// </summary>
            public void OnCompleted(Action continuation) => m_Awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => m_Awaiter.UnsafeOnCompleted(continuation);
        }
    }
}
