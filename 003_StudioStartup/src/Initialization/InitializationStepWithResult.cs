/*
 * Wraps a startup step that produces a value, so other code can await that value separately from
 * running the step. ExecuteAsync runs the subclass's ExecuteWithResultAsync through a private
 * wrapper that posts its result, cancellation or exception into a single completion source.
 * AwaitResultAsync hands out that source's task. ShouldWaitForResult decides whether the caller of
 * ExecuteAsync waits for the work or gets a completed task while the work continues in the
 * background.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.DataModel.Info;

namespace Studio.Startup.Initialization
{
    //This is a small utility class that manages an internal awaitable T, along with the ability to post results to it.
    public abstract class InitializationStepWithResult<T> : IInitializationStepWithResult<T>
    {
        //Instantiate a one-time use awaitable T
        private readonly UniTaskCompletionSource<T> _completionSource = new UniTaskCompletionSource<T>();

        public abstract bool IsCritical { get; }

        public abstract bool RequiresInternetConnection { get; }

        public abstract OptionalFeature? RequiredFeature { get; }

        public abstract InitializationType InitializationType { get; }

        /// <summary>
        /// Execute and provide a result that can be used by threads awaiting this task
        /// </summary>
        protected abstract UniTask<T> ExecuteWithResultAsync(CancellationToken cancellationToken);

        //If set to false, instead awaiting the result will just await the completion of the step
        protected virtual bool ShouldWaitForResult => true;

        public virtual UniTask ExecuteAsync(CancellationToken cancellationToken,
            System.IProgress<BasicProgressData> progress = null)
        {
            // When a subclass turns this off, ExecuteAsync returns at once and only callers of
            // AwaitResultAsync wait for the value. An exception from the background run still
            // reaches them through the completion source.
            if (ShouldWaitForResult)
            {
                //If waiting for result, wait for it to finish
                return InternalExecuteWithResultAsync(cancellationToken);
            }

            //This task should not be awaited and instead will finish before it's result has been posted - release the task and allow to execute in background.
            InternalExecuteWithResultAsync(cancellationToken).Forget();
            return UniTask.CompletedTask;
        }

        //Awaits the task then handles cancellations and such
        private async UniTask InternalExecuteWithResultAsync(CancellationToken cancellationToken)
        {
            try
            {
                //Execute the task and post the result
                T result = await ExecuteWithResultAsync(cancellationToken);
                // TrySetResult does not throw if an outcome was already posted, so a second run of
                // the step leaves the first outcome as the one every awaiter sees.
                _completionSource.TrySetResult(result);
            }
            catch (System.OperationCanceledException)
            {
                _completionSource.TrySetCanceled();
                // Rethrowing after posting the cancel lets both the caller awaiting ExecuteAsync
                // and any AwaitResultAsync callers observe it.
                throw;
            }
            catch (System.Exception e)
            {
                _completionSource.TrySetException(e);
                // Same pattern as cancellation: the fault is stored for result awaiters and also
                // propagated to whoever awaits the execution.
                throw;
            }
        }

        //Returns an awaitable. This will await until the Inner execution is finished then return with the finished T 
        public UniTask<T> AwaitResultAsync()
        {
            // Can be called before, during or after execution. Awaiting it before ExecuteAsync has
            // run just waits until the step posts an outcome.
            return _completionSource.Task;
        }
    }
}
