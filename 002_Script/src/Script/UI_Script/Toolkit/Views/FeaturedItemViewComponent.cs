/*
 * Extends the model item component with a button label. Its text is taken from the initialization
 * data's ButtonText each time the UI update runs.
 */
using Script.Services;
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// Featured item view component
    /// </summary>
    public class FeaturedItemViewComponent : ModelItemViewComponent<IFeaturedItemViewComponent.InitializationData>, IFeaturedItemViewComponent
    {
        [VisualElementReference]
        public Label ButtonLabel { get; private set; }

        /// <inheritdoc />
        public FeaturedItemViewComponent(VisualElement rootElement, IFeaturedItemViewComponent.InitializationData data, ITooltipService tooltipService) : base(rootElement, data, tooltipService)
        {
            // Binds ButtonLabel from this component's root element so that UpdateUI can set its
            // text.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
        }

        /// <inheritdoc />
        protected override void UpdateUI()
        {
            base.UpdateUI();
            // Runs after the base update, so the label and the base fields show the same Data.
            ButtonLabel.text = this.Data.ButtonText;
        }

        /// <summary />
        public class Factory : PlaceholderFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent> {}
    }
}
