/*
 * Registers in a Zenject container everything the home screen needs, through the static Install
 * that a caller gives its container. Views are built on each factory call. The screen's root comes
 * from the resolved view-root factory. Each tab view wraps a VisualElement that the caller
 * supplies. Each item view wraps a new clone of a layout loaded from Resources. Tab and item
 * controllers come from factories whose arguments, including the texture cache, are passed in by
 * the caller rather than resolved, so the caller decides which cache each controller uses. The
 * set-list services and categories are bound as singletons or factories.
 */
using Script.Preference;
using Studio.DataModel.BackendData;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Controllers;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using Studio.UI.Dropdown;
using Studio.UI.Factories;
using Studio.UI.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Binds the home screen: its view and controller, the six tabs' views and controllers, the
    /// item views (each on a fresh clone of its layout under Resources/Views) and item controllers,
    /// and the set lists the tabs show.
    /// </summary>
    public static class HomeScreenInstaller
    {
        /// <summary>
        /// Only adds bindings and builds nothing itself. Each lambda runs when its factory creates
        /// something, and each singleton is made when it is first resolved. The view lambdas
        /// resolve IViewRootFactory at that later point, so it must be bound by then, in this
        /// container or a parent. The signal declarations here need the signal bus to be installed
        /// for the container as well.
        /// </summary>
        public static void Install(DiContainer container)
        {
            // The home screen tells when it opens and which feature was used, and closes when the program quits.
            container.DeclareSignal<Studio.Application.Signals.HomeScreenOpenSignal>().OptionalSubscriber();
            // OptionalSubscriber lets both signals be fired when nothing is listening.
            container.DeclareSignal<Studio.Application.Signals.FeatureTagActivatedSignal>().OptionalSubscriber();

            // IViewRootFactory is resolved again on every Create. The HomeScreenView is then
            // instantiated on the root that the factory makes for the Views/HomeScreenView layout,
            // and the container fills in the view's other constructor parameters.
            container.BindFactory<IHomeScreenView, IHomeScreenView.Factory>()
                .FromMethod(c => c.Instantiate<HomeScreenView>(c.Resolve<IViewRootFactory>().Create("Views/HomeScreenView")));
            // The controller factory is the generic ControllerFactory, typed by the view
            // interface, the controller class and the view factory, rather than a lambda.
            container.BindFactory<IHomeScreenController, IHomeScreenController.Factory>()
                .FromFactory<ControllerFactory<IHomeScreenView, HomeScreenController, IHomeScreenView.Factory>>();

            // Tab views, each on its part of the home screen's tree.
            container.BindFactory<VisualElement, HomeScreenHomeTabViewComponent, HomeScreenHomeTabViewComponent.Factory>();
            // Each tab view factory takes the caller's VisualElement as its only runtime argument,
            // and Zenject's default construction injects it along with the container's
            // dependencies. No layout is loaded for tabs here.
            container.BindFactory<VisualElement, HomeScreenGalleryTabViewComponent, HomeScreenGalleryTabViewComponent.Factory>();
            container.BindFactory<VisualElement, HomeScreenMyStudioAndMyLikesTabViewComponent, HomeScreenMyStudioAndMyLikesTabViewComponent.Factory>();
            container.BindFactory<VisualElement, HomeScreenModelDetailsTabViewComponent, HomeScreenModelDetailsTabViewComponent.Factory>();
            container.BindFactory<VisualElement, HomeScreenLEGOSetDetailsTabViewComponent, HomeScreenLEGOSetDetailsTabViewComponent.Factory>();
            container.BindFactory<VisualElement, HomeScreenLEGOSetsTabViewComponent, HomeScreenLEGOSetsTabViewComponent.Factory>();

            // Item views.
            container.BindFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent, GalleryItemViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<GalleryItemViewComponent>(Item("GalleryItemViewComponent"), data));
            // Every Create calls Item again, so no two item views share a tree. The runtime data
            // and the clone go to Instantiate as extra arguments, which Zenject matches to
            // constructor parameters by type.
            container.BindFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent, RecentFileItemViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<RecentFileItemViewComponent>(Item("RecentFileItemViewComponent"), data));
            container.BindFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent, FeaturedItemViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<FeaturedItemViewComponent>(Item("FeaturedItemViewComponent"), data));
            container.BindFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent, LEGOSetItemViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<LEGOSetItemViewComponent>(Item("LEGOSetItemViewComponent"), data));
            container.BindFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent, MyStudioItemViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<MyStudioItemViewComponent>(Item("MyStudioItemViewComponent"), data));
            // The image slide is the one item view whose runtime data is ImageSlideData itself
            // rather than an InitializationData type.
            container.BindFactory<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<ImageSlideViewComponent>(Item("ImageSlideViewComponent"), data));
            container.BindFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<LEGOSetPartListItemViewComponent>(Item("LEGOSetPartListItemViewComponent"), data));
            // The dropdown menu factory has no runtime argument and no layout clone here.
            // SearchableDropdownMenu gets only what the container injects.
            container.BindFactory<ISearchableDropdownMenu, ISearchableDropdownMenu.Factory>().To<SearchableDropdownMenu>();

            // Tab and item controllers.
            container.BindFactory<IHomeScreenController, IHomeScreenHomeTabViewComponent, IWebCache<Texture2D>, IHomeScreenHomeTabController, IHomeScreenHomeTabController.Factory>()
                .To<HomeScreenHomeTabController>();
            // Every tab controller factory takes the parent screen controller, its tab view and an
            // IWebCache<Texture2D> from the caller. The cache therefore comes from whoever calls
            // Create, not from the container.
            container.BindFactory<IHomeScreenController, IHomeScreenGalleryTabViewComponent, IWebCache<Texture2D>, IHomeScreenGalleryTabController, IHomeScreenGalleryTabController.Factory>()
                .To<HomeScreenGalleryTabController>();
            container.BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioAndMyLikesTabController, IHomeScreenMyStudioAndMyLikesTabController.Factory>()
                .To<HomeScreenMyStudioAndMyLikesTabController>();
            // The My Studio and My Likes controllers take both the combined tab view and their own
            // sub-view, in that order, before the cache.
            container.BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyStudioTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioTabController, IHomeScreenMyStudioTabController.Factory>()
                .To<HomeScreenMyStudioTabController>();
            container.BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyLikesTabController, IHomeScreenMyLikesTabController.Factory>()
                .To<HomeScreenMyLikesTabController>();
            container.BindFactory<IHomeScreenController, IHomeScreenModelDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenModelDetailsTabController, IHomeScreenModelDetailsTabController.Factory>()
                .To<HomeScreenModelDetailsTabController>();
            container.BindFactory<IHomeScreenController, IHomeScreenLEGOSetsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetsTabController, IHomeScreenLEGOSetsTabController.Factory>()
                .To<HomeScreenLEGOSetsTabController>();
            container.BindFactory<IHomeScreenController, IHomeScreenLEGOSetDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabController, IHomeScreenLEGOSetDetailsTabController.Factory>()
                .To<HomeScreenLEGOSetDetailsTabController>();
            // Item controllers also take their model and the texture cache from the caller. The
            // gallery item controller additionally takes the like-status updater as a runtime
            // argument.
            container.BindFactory<GalleryModel, IGalleryModelLikeStatusUpdater, IWebCache<Texture2D>, IGalleryItemController, IGalleryItemController.Factory>()
                .To<GalleryItemController>();
            container.BindFactory<GalleryModel, IWebCache<Texture2D>, IMyStudioItemController, IMyStudioItemController.Factory>()
                .To<MyStudioItemController>();
            container.BindFactory<Script.Services.FeaturedItems.FeaturedItem, IWebCache<Texture2D>, IFeaturedItemController, IFeaturedItemController.Factory>()
                .To<FeaturedItemController>();
            container.BindFactory<LEGOSetQueryResultItem, IWebCache<Texture2D>, ILEGOSetItemController, ILEGOSetItemController.Factory>()
                .To<LEGOSetItemController>();
            // The recent-file controller receives an already built view, its initialization data
            // and an IFileOpener, all as runtime arguments.
            container.BindFactory<IRecentFileItemViewComponent, IRecentFileItemController.InitializationData, IFileOpener, IRecentFileItemController, IRecentFileItemController.Factory>()
                .To<RecentFileItemController>();
            container.BindFactory<ITutorialBannerViewComponent, ITutorialBannerController, ITutorialBannerController.Factory>()
                .To<TutorialBannerController>();
            // One preferences object and one tutorial manager per container, shared by everything
            // that resolves them from it.
            container.Bind<ITutorialBannerPreferences>().To<TutorialBannerPreferences>().AsSingle();
            container.Bind<Script.Tutorial.ITutorialManager>().To<TutorialManager>().AsSingle();

            // The set lists and suggestions.
            container.Bind<ILEGOSetSuggestionServiceSettings>().FromInstance(ScriptableObject.CreateInstance<LEGOSetSuggestionServiceSettings>()).AsSingle();
            // All four category factories take the default category's InitializationData, so the
            // categories differ only in the class that is built, not in their input.
            container.BindFactory<DefaultLEGOSetCategory.InitializationData, DefaultLEGOSetCategory, DefaultLEGOSetCategory.Factory>();
            container.BindFactory<DefaultLEGOSetCategory.InitializationData, MyCollectionLEGOSetCategory, MyCollectionLEGOSetCategory.Factory>();
            container.BindFactory<DefaultLEGOSetCategory.InitializationData, WantedListLEGOSetCategory, WantedListLEGOSetCategory.Factory>();
            container.BindFactory<DefaultLEGOSetCategory.InitializationData, PopularLEGOSetCategory, PopularLEGOSetCategory.Factory>();
            // The set-list service is bound to its interfaces only, so asking this container for
            // the concrete class fails. One instance serves every interface.
            container.BindInterfacesTo<LEGOSetListService>().AsSingle();
            container.Bind<ILEGOSetSuggestionService>().To<LEGOSetSuggestionService>().AsSingle();
            container.Bind<Studio.LEGOAPI.IBuildingInstructionAPI>().To<Studio.LEGOAPI.BuildingInstructionAPI>().AsSingle();
            container.Bind<ILEGOSetInfoService>().To<LEGOSetInfoService>().AsSingle();
        }

        /// <summary>
        /// Loads the layout Views/&lt;layoutName&gt; from a Resources folder and returns a new
        /// clone of its tree on every call. If the asset is missing, Resources.Load returns null,
        /// and CloneTree then throws inside the factory's Create.
        /// </summary>
        private static VisualElement Item(string layoutName)
        {
            return Resources.Load<VisualTreeAsset>("Views/" + layoutName).CloneTree();
        }
    }
}
