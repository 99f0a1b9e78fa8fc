/*
 * Renders one part-list row into a UI Toolkit element. The constructor resolves the child
 * elements, applies the initial data and makes the part number a clickable link. Every assignment
 * to Data redraws the whole row. The thumbnail is scaled to fit a box of aspect ratio
 * PartImageAspectRatio while keeping its own proportions.
 */
using Script.Services;
using Studio.UI;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class LEGOSetPartListItemViewComponent : ILEGOSetPartListItemViewComponent, IToolkitViewComponent
    {
        public VisualElement RootElement { get; }

        /// <summary>
        /// These properties are set by the GetVisualElementReferences call in the constructor.
        /// </summary>
        [VisualElementReference]
        public VisualElement IconInStudio { get; private set; }
        [VisualElementReference]
        public VisualElement IconNotInStudio { get; private set; }
        [VisualElementReference]
        public VisualElement PartImage { get; private set; }
        [VisualElementReference]
        public Label QuantityLabel { get; private set; }
        [VisualElementReference]
        public Label ItemNumberLabel { get; private set; }
        [VisualElementReference]
        public Label ItemNameLabel { get; private set; }
        
        private ILEGOSetPartListItemViewComponent.InitializationData _data;
        public ILEGOSetPartListItemViewComponent.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateView();
            }
        }
        
        public LEGOSetPartListItemViewComponent(VisualElement rootElement, ILEGOSetPartListItemViewComponent.InitializationData data, IURLOpener urlOpener)
        { 
            RootElement = rootElement;
            // Must run before Data is assigned, because the setter calls UpdateView, which uses
            // these elements.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            
            Data = data;

            // Add Manipulators
            ItemNumberLabel.AddManipulator(new LinkClickManipulator(urlOpener));
            ItemNumberLabel.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link, true));
        }

        private void UpdateView()
        {
            // The item--loading class stays on the row until a thumbnail is present.
            VisualElementUtility.SetContainsClass(RootElement, "item--loading", Data.Thumbnail == null);
            PartImage.style.backgroundImage = new StyleBackground(Data.Thumbnail);
            // The part number is wrapped in link markup; the closing tags assume the opening tag
            // starts a link, a colour and an underline.
            ItemNumberLabel.text = VisualElementUtility.FormatLabelLinkOpeningTag(Data.CatalogURL) + _data.PartNumber + "</u></color></link>";
            ItemNameLabel.text = Data.PartName;
            QuantityLabel.text = Data.Quantity.ToString();

            IconInStudio.style.display = Data.ExistsInStudio ? DisplayStyle.Flex : DisplayStyle.None;
            IconNotInStudio.style.display = Data.ExistsInStudio ? DisplayStyle.None : DisplayStyle.Flex;
           
            // With no thumbnail, the image sizing from the previous data is kept. Otherwise the
            // side that would overflow gets 100% and the other side shrinks. A 120×40 thumbnail
            // has ratio 3, which is above 2.4, so it gets width 100% and height 80%. A 60×40
            // thumbnail has ratio 1.5, so it gets width 62.5% and height 100%.
            if (Data.Thumbnail != null)
            {
                var aspectRatio = (float)Data.Thumbnail.width / Data.Thumbnail.height; 
                PartImage.style.flexGrow = 0;
                if (aspectRatio > PartImageAspectRatio)
                {
                    PartImage.style.width = new StyleLength(Length.Percent(100));
                    PartImage.style.height = new StyleLength(Length.Percent(100 * PartImageAspectRatio / aspectRatio));
                }
                else
                {
                    PartImage.style.width = new StyleLength(Length.Percent(100 * aspectRatio / PartImageAspectRatio));
                    PartImage.style.height = new StyleLength(Length.Percent(100));
                }
            }
        }

        /// <summary>
        /// Width divided by height of the box the thumbnail is fitted into.
        /// </summary>
        public const float PartImageAspectRatio = 2.4f;
        
        public class Factory:PlaceholderFactory<ILEGOSetPartListItemViewComponent.InitializationData,LEGOSetPartListItemViewComponent>
        {}
    }
}
