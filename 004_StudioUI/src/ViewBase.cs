using System;
using Cysharp.Threading.Tasks;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI
{
    /// <summary>
    /// Base of the views: holds the view root, closes it once and reports the close.
    /// </summary>
    public class ViewBase : IView
    {
        private readonly IViewRoot _viewRoot;
        private readonly UniTaskCompletionSource _closed = new UniTaskCompletionSource();
        private bool _isClosed;

        public ViewBase(IViewRoot viewRoot)
        {
            _viewRoot = viewRoot;
            _viewRoot.Reloaded += HandleViewReloaded;
            _viewRoot.Destroyed += HandleViewRootDestroyed;
        }

        public event Action Closed;

        /// <summary>
        /// A view the container makes joins the scene's view stack, so keys reach it while it is open;
        /// scenes without a stack (the first scene) leave it out.
        /// </summary>
        [Inject]
        public void JoinViewStack([InjectOptional] ViewStack viewStack = null)
        {
            if (viewStack != null && !_isClosed)
            {
                viewStack.Push(this);
            }
        }

        /// <summary>
        /// The root element of the view's tree.
        /// </summary>
        public VisualElement VisualElement => _viewRoot.RootElement;

        /// <summary>
        /// True while a text field of this view has the focus.
        /// </summary>
        public bool IsTextFieldFocused
        {
            get
            {
                var focused = VisualElement.focusController.focusedElement as TextField;
                return focused != null && VisualElement.Contains(focused);
            }
        }

        /// <summary>
        /// Returns true when the view handled the event, so that no view below gets it.
        /// </summary>
        public virtual bool HandleCustomEvent<T>(T evt) => false;

        protected virtual void HandleViewReloaded()
        {
        }

        /// <summary>
        /// The tree is gone, so the view counts as closed.
        /// </summary>
        protected virtual void HandleViewRootDestroyed()
        {
            if (!_isClosed)
            {
                Close();
            }
        }

        public virtual void Close()
        {
            if (_isClosed)
            {
                return;
            }

            _isClosed = true;
            _viewRoot.Destroy();
            Closed?.Invoke();
            _closed.TrySetResult();
        }

        public UniTask AwaitClose() => _closed.Task;
    }
}
