/*
 * Shows the user's liked models as a wrapping virtual list inside a scroll view supplied by the
 * caller, sized and spaced with the values HomeScreenView uses for its gallery items. The list
 * calls CreateListViewItem for each new item, which builds it through the injected factory.
 */
using Studio.UI.Components;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
	public class HomeScreenMyLikesTabViewComponent : IHomeScreenMyLikesTabViewComponent
	{
		public VisualElement RootElement { get; }

		[field: VisualElementReference]
		public VisualElement MyLikedModelList { get; private set; }

		IVirtualListViewComponent<IGalleryItemViewComponent> IHomeScreenMyLikesTabViewComponent.GalleryItems => GalleryItems;
		public WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent> GalleryItems { get; }
		private readonly GalleryItemViewComponent.Factory _galleryItemFactory;
		private bool _isLoading;

		public HomeScreenMyLikesTabViewComponent(VisualElement rootElement, ScrollView scrollView, GalleryItemViewComponent.Factory galleryItemFactory)
		{
			RootElement = rootElement;
			// Fills MyLikedModelList from rootElement, which must happen before that element is
			// passed to the list component below.
			VisualElementUtility.GetVisualElementReferences(this, rootElement);
			_galleryItemFactory = galleryItemFactory;
			GalleryItems = new WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent>(scrollView, MyLikedModelList, 
				HomeScreenView.GalleryItemSizing, HomeScreenView.GalleryItemSpacingVector, CreateListViewItem);
		}

		private GalleryItemViewComponent CreateListViewItem()
		{
			// Each item is created with a new, empty InitializationData, so no model content is
			// set at creation.
			return _galleryItemFactory.Create(new IGalleryItemViewComponent.InitializationData());
		}
	}
}
