namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// The backdrop shown behind a popup, below the popup and above the content under it.
    /// </summary>
    public interface IShadowRoot
    {
        void Show(int order, string tag, bool closeOnClick);

        void Hide();
    }
}
