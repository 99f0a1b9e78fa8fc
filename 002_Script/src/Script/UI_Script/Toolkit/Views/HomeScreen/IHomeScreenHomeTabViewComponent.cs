/*
 * Contract for the home tab view, which holds one list component per section, each filled from its
 * own initialization-data struct, plus the banner's own view component. The Show flags let the
 * controller hide a section, the scroll position can be read and restored, and the three events
 * ask for more staff picks, liked models or sets.
 */
using System;
using Studio.UI;
using Studio.UI.Components;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// The home tab: tutorial banner, recent files, staff picks, liked models, featured items and
    /// set suggestions, each section shown or hidden on its own.
    /// </summary>
    public interface IHomeScreenHomeTabViewComponent : IToolkitViewComponent
    {
        public ITutorialBannerViewComponent TutorialBannerViewComponent { get; }
        public IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> StaffPickItems { get; }
        public IListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent> RecentFileItems { get; }
        public IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> LikedItems { get; }
        public IListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent> FeaturedItems { get; }
        public IListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent> LEGOSetItems { get; }
        /// <summary>
        /// Both readable and writable, so a saved scroll position can be read out and later put
        /// back.
        /// </summary>
        public float ScrollPosition { get; set; }
        public bool ShowLikedItems { get; set; }
        public bool ShowStaffPicks { get; set; }
        public bool ShowFeaturedItems { get; set; }
        public bool ShowLEGOSetItems { get; set; }
        public event Action ViewMoreStaffPicksButtonPressed;
        public event Action ViewMoreLikedItemsButtonPressed;
        public event Action ViewMoreLEGOSetsButtonPressed;
    }
}
