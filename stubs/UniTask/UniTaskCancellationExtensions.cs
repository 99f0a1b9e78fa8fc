// Stand-in for UniTask's GetCancellationTokenOnDestroy: a token cancelled when the GameObject is destroyed.
using System.Threading;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskCancellationExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (!gameObject) return new CancellationToken(true);
            var trigger = gameObject.GetComponent<AsyncDestroyTrigger>() ?? gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.CancellationToken;
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component) =>
            component ? component.gameObject.GetCancellationTokenOnDestroy() : new CancellationToken(true);
    }
}
