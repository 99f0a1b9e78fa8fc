/*
 * Item card for a set that adds a part count to the shared name-and-thumbnail card. The count
 * label is looked up in the constructor and filled each time the base refresh runs.
 */
using Script.Services;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class LEGOSetItemViewComponent : ModelItemViewComponent<ILEGOSetItemViewComponent.InitializationData>, ILEGOSetItemViewComponent
    {
        [VisualElementReference]
        public Label PartCountLabel { get; private set; }

        public LEGOSetItemViewComponent(VisualElement rootElement, ILEGOSetItemViewComponent.InitializationData data, ITooltipService tooltipService) : base(rootElement, data, tooltipService)
        {
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
        }
        
        protected override void UpdateUI()
        {
            base.UpdateUI();

            // A negative PartCount is shown as loading, so -1 gives LOADING..., while 0 gives 0
            // PARTS and 812 gives 812 PARTS.
            PartCountLabel.text = Data.PartCount >= 0 ? $"{Data.PartCount} PARTS" : "LOADING...";
        }
        
        public class Factory : Zenject.PlaceholderFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>
        {
        }
    }
}
