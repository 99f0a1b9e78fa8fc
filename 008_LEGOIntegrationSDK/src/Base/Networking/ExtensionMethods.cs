/*
 * Lets code `await` a Unity AsyncOperation: the operation's completed event finishes a task
 * completion source with null, and that task's awaiter is returned.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base.Networking
{
    public static class ExtensionMethods
    {
        public static TaskAwaiter GetAwaiter(this AsyncOperation asyncOp)
        {
            var tcs = new TaskCompletionSource<object>();
            asyncOp.completed += _ => tcs.SetResult(null);
            return ((Task)tcs.Task).GetAwaiter();
        }
    }
}
