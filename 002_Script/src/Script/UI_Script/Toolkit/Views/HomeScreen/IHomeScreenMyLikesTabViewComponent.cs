/*
 * Contract for the My Likes inner tab, exposing only its virtual list of gallery items.
 */
using Studio.UI;
using Studio.UI.Components;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenMyLikesTabViewComponent : IToolkitViewComponent
    {
        public IVirtualListViewComponent<IGalleryItemViewComponent> GalleryItems { get; }
    }
}
