using UnityEngine.UIElements;

namespace Studio.UI.Services
{
    /// <summary>
    /// Makes view roots from the layouts under Resources, on one panel.
    /// </summary>
    public interface IViewRootFactory
    {
        /// <summary>
        /// The element that holds every view on the screen.
        /// </summary>
        VisualElement Panel { get; }

        IViewRoot Create(string layoutPath);
    }
}
