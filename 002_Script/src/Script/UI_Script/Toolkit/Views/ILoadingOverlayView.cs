using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// An overlay that blocks the screen while a task runs, with a line of text.
    /// </summary>
    public interface ILoadingOverlayView : IView
    {
        string LabelText { get; set; }

        public class Factory : Zenject.PlaceholderFactory<string, ILoadingOverlayView>
        {
        }
    }
}
