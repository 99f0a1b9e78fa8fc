using Studio.View.Overlay;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A shown shadow backdrop; disposing it hides the backdrop's root.
    /// </summary>
    public class OverlayShadow : IOverlayShadow
    {
        private IShadowRoot _root;

        public OverlayShadow(IShadowRoot root)
        {
            _root = root;
        }

        public void Dispose()
        {
            _root?.Hide();
            _root = null;
        }
    }
}
