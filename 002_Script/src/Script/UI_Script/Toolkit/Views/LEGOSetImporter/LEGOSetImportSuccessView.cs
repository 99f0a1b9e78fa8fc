/*
 * Shows a popup after a successful import. It lists instruction links as image slides and has a
 * loading indicator and an OK button that closes it. The list is built over
 * InstructionListContainer. Its ListChanged handler hides that container whenever the list is
 * empty, so an empty result shows no blank area.
 */
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public interface ILEGOSetImportSuccessView : IView
    {
        IListViewComponent<ImageSlideData, IImageSlideViewComponent> InstructionLinkList { get; }
        bool IsLoading { get; set; }
        
        public class Factory : PlaceholderFactory<ILEGOSetImportSuccessView>{}
    }

    public class LEGOSetImportSuccessView : PopupView, ILEGOSetImportSuccessView
    {
        [VisualElementReference] public VisualElement InstructionListContainer { get; private set; }
        [VisualElementReference] public Button OkayButton { get; private set; }
        [VisualElementReference] public VisualElement InstructionLoadingContainer { get; private set; }
        
        public ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent> InstructionLinkList { get; }
        IListViewComponent<ImageSlideData, IImageSlideViewComponent> ILEGOSetImportSuccessView.InstructionLinkList => InstructionLinkList;

        /// <summary>
        /// Reads and writes the inline display style of the loading container. The getter reports
        /// true only when Flex was set on that inline style, as this setter does.
        /// </summary>
        public bool IsLoading
        {
            get => InstructionLoadingContainer.style.display.value == DisplayStyle.Flex;
            set => InstructionLoadingContainer.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }

        public LEGOSetImportSuccessView(IViewRoot viewRoot, IShadowRoot shadowRoot,
            ImageSlideViewComponent.Factory imageSlideViewComponentFactory) : base(viewRoot, shadowRoot)
        {
            // The element-reference properties must be filled before the list component is built
            // over InstructionListContainer and before OkayButton is subscribed.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            
            InstructionLinkList = new ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent>(InstructionListContainer, imageSlideViewComponentFactory);
            InstructionLinkList.ListChanged += HandleInstructionLinkListChanged;

            OkayButton.clicked += OnClickClose;
            
            // Starts with an empty list and the loading indicator hidden until a caller fills the
            // list or sets IsLoading.
            InstructionLinkList.ClearItems();
            IsLoading = false;
        }

        /// <summary>
        /// Runs on every list change. A count of 0 sets None and any other count sets Flex.
        /// </summary>
        private void HandleInstructionLinkListChanged()
        {
            InstructionListContainer.style.display =
                InstructionLinkList.Count == 0 ? DisplayStyle.None : DisplayStyle.Flex;
        }
    }
}
