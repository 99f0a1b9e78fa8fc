// Stand-in for UniTask's AsyncDestroyTrigger: a component whose token is cancelled when its GameObject is destroyed.
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Triggers
{
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        readonly CancellationTokenSource m_Source = new CancellationTokenSource();

        public CancellationToken CancellationToken => m_Source.Token;

        // Runs on destruction whether or not the object was ever active.
        internal override void OnDestroyedStandIn()
        {
            m_Source.Cancel();
        }
    }
}
