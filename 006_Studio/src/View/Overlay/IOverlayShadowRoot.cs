using Script.UI_Script.Toolkit.Views;

namespace Studio.View.Overlay
{
    /// <summary>
    /// A shadow backdrop under popups that hands out each showing as an object; disposing it hides
    /// the backdrop again.
    /// </summary>
    public interface IOverlayShadowRoot : IShadowRoot
    {
        IOverlayShadow Create(int order, string tag);
    }
}
