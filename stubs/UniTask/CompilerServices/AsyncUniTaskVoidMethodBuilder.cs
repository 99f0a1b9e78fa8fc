// Stand-in for UniTask's method builder of async UniTaskVoid methods: exceptions (except cancellation) are logged.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder m_Builder;

        public static AsyncUniTaskVoidMethodBuilder Create() => Internal.PendingAsync.Started(new AsyncUniTaskVoidMethodBuilder { m_Builder = AsyncTaskMethodBuilder.Create() });

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            m_Builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);
        public void SetResult() { Internal.PendingAsync.Finished(); m_Builder.SetResult(); }

        public void SetException(Exception exception)
        {
            Internal.PendingAsync.Finished();
            // The exception is logged at once on the current thread. UniTask instead hands it to
            // UniTaskScheduler.PublishUnobservedTaskException, whose handling can be configured.
            if (!(exception is OperationCanceledException)) UnityEngine.Debug.LogException(exception);
            m_Builder.SetResult();
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
