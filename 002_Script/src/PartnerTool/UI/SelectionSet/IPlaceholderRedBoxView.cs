using Studio.UI;

namespace PartnerTool.UI.SelectionSet
{
    /// <summary>
    /// The placeholder view for a selection set's red box.
    /// </summary>
    public interface IPlaceholderRedBoxView : IView
    {
    }
}
