/*
 * View that only passes its ViewRoot to StudioViewBase and adds no members beyond implementing
 * IPlaceholderRedBoxView.
 */
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;

namespace PartnerTool.UI.SelectionSet
{
    public class PlaceholderRedBoxView : StudioViewBase, IPlaceholderRedBoxView
    {
        public PlaceholderRedBoxView(ViewRoot viewRoot) : base(viewRoot)
        {

        }
    }
}
