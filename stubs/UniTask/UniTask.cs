// Stand-in for UniTask's UniTask: an awaitable struct over a System.Threading.Tasks.Task (default = completed).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        readonly Task m_Task;

        internal UniTask(Task task)
        {
            m_Task = task;
        }

        internal Task TaskStandIn => m_Task ?? Task.CompletedTask;

        public UniTaskStatus Status => StatusOf(m_Task);

        internal static UniTaskStatus StatusOf(Task task)
        {
            if (task == null) return UniTaskStatus.Succeeded;
            switch (task.Status)
            {
                case TaskStatus.RanToCompletion: return UniTaskStatus.Succeeded;
                case TaskStatus.Faulted: return UniTaskStatus.Faulted;
                case TaskStatus.Canceled: return UniTaskStatus.Canceled;
                default: return UniTaskStatus.Pending;
            }
        }

        /// <summary>
        /// Because a framework Task backs every value, the same UniTask can be awaited more than
        /// once here. UniTask's pooled sources allow only one await.
        /// </summary>
        public Awaiter GetAwaiter() => new Awaiter(TaskStandIn);

        public override string ToString() => "(" + Status + ")";

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly TaskAwaiter m_Awaiter;

            internal Awaiter(Task task)
            {
                m_Awaiter = task.GetAwaiter();
            }

            public bool IsCompleted => m_Awaiter.IsCompleted;
            public void GetResult() => m_Awaiter.GetResult();
            public void OnCompleted(Action continuation) => m_Awaiter.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => m_Awaiter.UnsafeOnCompleted(continuation);
        }
    }
}
