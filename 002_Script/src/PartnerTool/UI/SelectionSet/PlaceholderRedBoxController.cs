/*
 * Controller that takes an IPlaceholderRedBoxView in its constructor but neither stores it nor
 * subscribes to it.
 */
using Studio.UI;
using UnityEngine;
using PartnerTool.UI.SelectionSet;


namespace PartnerTool.UI.SelectionSet
{
    public class PlaceholderRedBoxController : IPlaceholderRedBoxController
    {
        public PlaceholderRedBoxController(IPlaceholderRedBoxView view)
        {

        }
    }
}
