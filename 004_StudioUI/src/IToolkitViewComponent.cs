using UnityEngine.UIElements;

namespace Studio.UI
{
    /// <summary>
    /// A part of a view, built on an element of the view's tree.
    /// </summary>
    public interface IToolkitViewComponent
    {
        VisualElement RootElement { get; }
    }
}
