// Stand-in for UniTask's method builder of async UniTask<T> methods: delegates to the framework's AsyncTaskMethodBuilder<T>.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncTaskMethodBuilder<T> m_Builder;

        public static AsyncUniTaskMethodBuilder<T> Create() => Internal.PendingAsync.Started(new AsyncUniTaskMethodBuilder<T> { m_Builder = AsyncTaskMethodBuilder<T>.Create() });

        /// <summary>
        /// The result is carried by a framework Task&lt;T&gt;, unlike UniTask's builder, which
        /// keeps results in pooled promise objects.
        /// </summary>
        public UniTask<T> Task => new UniTask<T>(m_Builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            m_Builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);
        public void SetResult(T result) { Internal.PendingAsync.Finished(); m_Builder.SetResult(result); }
        public void SetException(Exception exception) { Internal.PendingAsync.Finished(); m_Builder.SetException(exception); }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
