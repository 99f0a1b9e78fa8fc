// Stand-in for UniTask's extension methods: Forget (exceptions logged), AsUniTask/AsTask, AttachExternalCancellation, ContinueWith.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => Forget(task.TaskStandIn);

        public static void Forget<T>(this UniTask<T> task) => Forget(task.TaskStandIn);

        // Runs without being awaited; a failure other than cancellation goes to Debug.LogException.
        public static void Forget(this Task task)
        {
            if (task.IsCompleted) { Report(task); return; }
            task.ContinueWith(Report, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>
        /// Faults are logged directly here. UniTask's Forget passes them to
        /// UniTaskScheduler.PublishUnobservedTaskException instead.
        /// </summary>
        static void Report(Task task)
        {
            if (!task.IsFaulted) return;
            var error = task.Exception.InnerExceptions.Count == 1 ? task.Exception.InnerException : task.Exception;
            if (!(error is OperationCanceledException)) Debug.LogException(error);
        }

        /// <summary>
        /// useCurrentSynchronizationContext is ignored here. UniTask uses it to resume on the
        /// captured synchronization context.
        /// </summary>
        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true) => new UniTask(task);

        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true) => new UniTask<T>(task);

        public static Task AsTask(this UniTask task) => task.TaskStandIn;

        public static Task<T> AsTask<T>(this UniTask<T> task) => task.TaskStandIn;

        // Completes with the task, or is cancelled as soon as cancellationToken is (the task itself runs on).
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken) =>
            cancellationToken.CanBeCanceled ? new UniTask(task.TaskStandIn.WaitAsync(cancellationToken)) : task;

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken) =>
            cancellationToken.CanBeCanceled ? new UniTask<T>(task.TaskStandIn.WaitAsync(cancellationToken)) : task;

        public static async UniTask ContinueWith<T>(this UniTask<T> task, Action<T> continuationFunction) =>
            continuationFunction(await task);
    }
}
