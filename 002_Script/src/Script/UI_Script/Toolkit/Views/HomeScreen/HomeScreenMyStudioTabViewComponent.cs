/*
 * Wraps the element tree of the My Studio tab and builds a wrapping virtual list of studio items
 * inside the given scroll view. The list is sized and spaced with the home screen's shared gallery
 * constants, so these items lay out like the other gallery grids. List items are created on demand
 * through the injected factory, each starting from default initialization data.
 */
using Studio.UI.Components;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenMyStudioTabViewComponent : IHomeScreenMyStudioTabViewComponent
    {
        private readonly MyStudioItemViewComponent.Factory _myStudioItemFactory;

        public VisualElement RootElement { get; }

        [VisualElementReference] public VisualElement MyStudioModelList { get; private set; }

        public WrappingVirtualListViewComponent<IMyStudioItemViewComponent, MyStudioItemViewComponent> MyStudioItems { get; }
        IVirtualListViewComponent<IMyStudioItemViewComponent> IHomeScreenMyStudioTabViewComponent.MyStudioItems => MyStudioItems;

        public HomeScreenMyStudioTabViewComponent(VisualElement rootElement, ScrollView scrollView,
            MyStudioItemViewComponent.Factory myStudioItemFactory)
        {
            RootElement = rootElement;
            _myStudioItemFactory = myStudioItemFactory;

            // MyStudioModelList is only ever set through this attribute-driven lookup, so the
            // lookup has to run before the list below is built with it as its container.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);

            MyStudioItems = new WrappingVirtualListViewComponent<IMyStudioItemViewComponent, MyStudioItemViewComponent>(scrollView,
                MyStudioModelList,
                HomeScreenView.GalleryItemSizing,
                HomeScreenView.GalleryItemSpacingVector,
                CreateListViewItem);
        }
        
        /// <summary>
        /// Callback the virtual list uses whenever it needs another item element; the item's real
        /// data is supplied later through the list, not here.
        /// </summary>
        private MyStudioItemViewComponent CreateListViewItem()
        {
            return _myStudioItemFactory.Create(default(IMyStudioItemViewComponent.InitializationData));
        }
    }
}
