/*
 * Card for a recently opened file that adds a sample marker and a part count to the shared card.
 * Both labels are found by name in the constructor and refreshed after the base UpdateUI.
 */
using Script.Services;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class RecentFileItemViewComponent : ModelItemViewComponent<IRecentFileItemViewComponent.InitializationData>, IRecentFileItemViewComponent
    {
        private const string k_SampleLabelName = "SampleLabel";
        private const string k_PartCountLabelName = "PartCountLabel";

        public Label SampleLabel { get; }
        
        public Label PartCountLabel { get; }


        /// <summary>
        /// With this false, a file without a thumbnail gets only the no-thumbnail class, never the
        /// loading one.
        /// </summary>
        protected override bool UseLoadingClass => false;


        public RecentFileItemViewComponent(VisualElement rootElement, IRecentFileItemViewComponent.InitializationData data, ITooltipService tooltipService) : base(rootElement, data, tooltipService)
        {
            SampleLabel = rootElement.Q<Label>(k_SampleLabelName);
            PartCountLabel = rootElement.Q<Label>(k_PartCountLabelName);
        }
        
        protected override void UpdateUI()
        {
            base.UpdateUI();

            SampleLabel.style.display = Data.IsSample ? DisplayStyle.Flex : DisplayStyle.None;

            // The count is printed as given, so 250 gives 250 PARTS.
            PartCountLabel.text = $"{Data.PartCount} PARTS";
        }
        
        
        public class Factory : Zenject.PlaceholderFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>
        {
        }
    }
}
