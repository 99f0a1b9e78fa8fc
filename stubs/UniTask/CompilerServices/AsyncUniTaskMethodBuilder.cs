// Stand-in for UniTask's method builder of async UniTask methods: delegates to the framework's AsyncTaskMethodBuilder.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder m_Builder;

        public static AsyncUniTaskMethodBuilder Create() => Internal.PendingAsync.Started(new AsyncUniTaskMethodBuilder { m_Builder = AsyncTaskMethodBuilder.Create() });

        /// <summary>
        /// A framework Task backs the result, so each async UniTask method allocates a Task here.
        /// UniTask's own builder uses pooled promise objects instead.
        /// </summary>
        public UniTask Task => new UniTask(m_Builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            m_Builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);
        public void SetResult() { Internal.PendingAsync.Finished(); m_Builder.SetResult(); }
        public void SetException(Exception exception) { Internal.PendingAsync.Finished(); m_Builder.SetException(exception); }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
