using UnityEngine.UIElements;

namespace Studio.UI.Controls
{
    /// <summary>
    /// The element that shows something is loading (a layout names it as Studio.UI.Controls.LoadingSpinner).
    /// </summary>
    public class LoadingSpinner : VisualElement
    {
        public const string SpinnerClass = "loading-spinner";

        public LoadingSpinner()
        {
            AddToClassList(SpinnerClass);
        }
    }
}
