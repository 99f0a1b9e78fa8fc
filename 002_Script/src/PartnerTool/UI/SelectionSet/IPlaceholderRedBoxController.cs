namespace PartnerTool.UI.SelectionSet
{
    /// <summary>
    /// The controller of the placeholder red box view.
    /// </summary>
    public interface IPlaceholderRedBoxController
    {
    }
}
