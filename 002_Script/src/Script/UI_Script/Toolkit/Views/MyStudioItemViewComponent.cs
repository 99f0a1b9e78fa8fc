/*
 * Card for a user's own item that adds a published badge and a dated label to the shared card.
 * Both are refreshed after the base UpdateUI.
 */
using Script.Services;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class MyStudioItemViewComponent : ModelItemViewComponent<IMyStudioItemViewComponent.InitializationData>, IMyStudioItemViewComponent
    {
        public const string ModifiedDateLabelFormatPublished = "Published: {0}";
        public const string ModifiedDateLabelFormatNotPublished = "Uploaded: {0}";

        [VisualElementReference]
        public Label ModifiedDateLabel { get; private set; }

        [VisualElementReference]
        public VisualElement PublishedBadgeElement { get; private set; }

        public MyStudioItemViewComponent(VisualElement rootElement, IMyStudioItemViewComponent.InitializationData data, ITooltipService tooltipService) : base(rootElement, data, tooltipService)
        {
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();

            // Published items show the badge; others hide it with display None, so it takes no
            // space.
            PublishedBadgeElement.style.display = Data.IsPublished ? DisplayStyle.Flex : DisplayStyle.None;
            
            string date = FormattingUtility.FormatDate(Data.ModifiedDate);
            // The same formatted date goes into one of two formats: published gives Published:
            // followed by the date, otherwise Uploaded: followed by it.
            ModifiedDateLabel.text = Data.IsPublished ? string.Format(ModifiedDateLabelFormatPublished, date) : string.Format(ModifiedDateLabelFormatNotPublished, date);
        }

        public class Factory : Zenject.PlaceholderFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent>
        {
        }
    }
}
