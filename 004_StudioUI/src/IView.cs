using System;
using Cysharp.Threading.Tasks;

namespace Studio.UI
{
    /// <summary>
    /// A view that a controller drives.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Raised once, when the view closes.
        /// </summary>
        event Action Closed;

        void Close();

        /// <summary>
        /// Completes when the view has closed.
        /// </summary>
        UniTask AwaitClose();
    }
}
