/*
 * Builds the program's main Zenject container as a scene MonoInstaller. Its InstallBindings
 * registers file and part data, physics and model services, preferences, web APIs, sign-in,
 * analytics and tracking, set import, export and conversion services, and the dialog and view
 * factories. Preference assets and the endpoints-map path assigned in the inspector arrive through
 * serialized fields and are bound as instances. Most services are singletons made on first
 * resolve; those marked NonLazy are built as soon as the container finishes installing. Views are
 * made per factory call on a fresh tree, either as a root from the resolved view-root factory or
 * as a raw cloned layout, and HomeScreenInstaller adds the home screen's bindings to the same
 * container. The part meta-info manager is the one object carried between scenes, and it is reused
 * or replaced depending on whether the start-up configuration is present.
 */
using Script.UI_Script.Toolkit.Views;
using Studio.Application.Services;
using Studio.BFF.API;
using Studio.Common.Client;
using Studio.Common.Path;
using UnityEngine;
using Studio.UI;
using Studio.UI.Services;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Binds the program's services, views and factories.
    /// </summary>
    public class StudioMonoInstaller : MonoInstaller
    {
        /// <summary>
        /// Path of the external endpoints map, set in the inspector and passed to the endpoints map
        /// service's constructor as an explicit argument.
        /// </summary>
        [SerializeField]
        private DynamicPathBase _externalEndPointsMapFilePath;

        /// <summary>
        /// Consent preferences asset from the inspector, bound as the IUnityAnalyticsPreferences
        /// instance.
        /// </summary>
        [SerializeField]
        private Script.Preference.UnityAnalyticsPreferences _unityAnalyticsPreferences;

        /// <summary>
        /// Bound under its own concrete type, so consumers ask for this class and not an interface.
        /// </summary>
        [SerializeField]
        private Script.Preference.YesNoDialogDontShowAgainPreferences _yesNoDialogDontShowAgainPreferences;

        /// <summary>
        /// Bound to all of its interfaces, not to its own type.
        /// </summary>
        [SerializeField]
        private Script.Preference.LEGOSetSearchPreferences _legoSetSearchPreferences;

        /// <summary>
        /// The fixed shortcut set from the inspector, bound as a single instance under its concrete
        /// type.
        /// </summary>
        [SerializeField]
        private Script.Services.StaticKeyboardShortcutsScriptableObject _staticKeyboardShortcuts;

        /// <summary>
        /// Bound as IStoredUserInfoPreference next to the tracking services.
        /// </summary>
        [SerializeField]
        private Script.Preference.StoredUserInfoPreference _storedUserInfoPreference;

        /// <summary>
        /// Bound as IModelExportPreferences next to the export popup's factory.
        /// </summary>
        [SerializeField]
        private Script.Preference.ModelExportPreferences _modelExportPreferences;

        /// <summary>
        /// Zenject calls this once while it installs the scene context. Most lines only register
        /// bindings, but some act right away. These immediate steps are: looking up the scene's
        /// UnityConfiguration and possibly disposing the old meta-info manager, building
        /// Preferences, initializing the sign-in SDK root and reading three of its properties,
        /// reading Instance singletons, resolving two directory services, and reading an optional
        /// server file for the contest address. The lambdas in factory bindings, by contrast, run
        /// only when a view or controller is created.
        /// </summary>
        public override void InstallBindings()
        {
            // The process-wide FileSystemService.Instance, taken as it is when this line runs.
            Container.Bind<IFileSystemService>().FromInstance(FileSystemService.Instance).AsSingle();
            // LDraw core: feature flags (parts updates, contests, the instruction maker and the new-parts palette on; README says which stay off), part folders, the part path index and the colour table.
            Container.Bind<Script.FeatureManagement.IFeatureFlags>().FromInstance(new Script.FeatureManagement.FeatureFlags(new[] { Studio.DataModel.Info.OptionalFeature.CheckForBrickUpdates, Studio.DataModel.Info.OptionalFeature.CommunityContests, Studio.DataModel.Info.OptionalFeature.InstructionMaker, Studio.DataModel.Info.OptionalFeature.NewPartsPalette })).AsSingle();
            // NonLazy: the parts manager, the new-parts path list and the path library below are
            // all created when the container finishes installing, before anything asks for them.
            Container.BindInterfacesAndSelfTo<CustomPartsManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<Script.Supports.NewPartsUpdatePathList>().AsSingle().NonLazy();
            Container.Bind<LDrawPathLibrary>().AsSingle().NonLazy();
            // The colour table is a lazy singleton, made on first resolve.
            Container.BindInterfacesAndSelfTo<PartnerColorLibrary>().AsSingle();
            // Physics data: the parts catalogue, the file readers and the connectivity and collider databases.
            Container.BindInterfacesAndSelfTo<PartIdInfoManager>().AsSingle().NonLazy();
            // The part-ID catalogue above is eager. This reader queue, the reader map and the
            // database services that follow are lazy singletons.
            Container.BindInterfacesAndSelfTo<Studio.Connectivity.PhysicsFileReaderQueue>().AsSingle();
            Container.Bind<Studio.Connectivity.PhysicsFileReaderMap>().AsSingle();
            Container.Bind<Studio.Application.Services.Physics.IPhysicsLoadingService>().To<Studio.Application.Services.Physics.PhysicsLoadingService>().AsSingle();
            // Eagerly created and bound under its concrete type only.
            Container.Bind<Script.Physics.TemporaryPhysicsService>().AsSingle().NonLazy();
            Container.Bind<Script.Services.IStudioFileInfoService>().To<Script.Services.StudioFileInfoService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Physics.ConnectivityDatabaseService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Physics.ColliderDatabaseService>().AsSingle();
            // Model core: the loaded file and the model library, which reads parts on its own thread.
            Container.BindInterfacesAndSelfTo<Script.Services.LoadedFileService>().AsSingle().NonLazy();
            // Reference images of the loaded file; their changes can be recorded for undo.
            Container.Bind<Script.Services.IReferenceImageService>().To<Script.Services.ReferenceImageService>().AsSingle();
            // The model library is eager, so it exists as soon as the container is built.
            Container.BindInterfacesAndSelfTo<ModelLibrary>().AsSingle().NonLazy();
            // Part meta info: the start's scene (the one holding UnityConfiguration) makes it and starts loading into it, and does
            // not dispose it; the next scene (build mode) binds that same one and disposes it. A new one ends the one before.
            var metaInfo = FindObjectOfType<UnityConfiguration>() == null ? BLBrickMetaInfoManager.Instance : null;
            // metaInfo is null when this scene holds a UnityConfiguration, and also when the scene
            // has none and no Instance exists yet. In the start scene, the configuration is found,
            // so a new manager is bound. In the next scene, none is found and the start scene's
            // Instance is reused. In a scene without one, started before any Instance exists, a
            // new manager is bound as well.
            if (metaInfo == null)
            {
                // Disposes whatever Instance an earlier container left behind before the new
                // singleton is made. With no Instance, the ?. call does nothing.
                BLBrickMetaInfoManager.Instance?.Dispose();
                // All three bindings use AsSingle on the same concrete type, which Zenject shares
                // per concrete type, so one manager serves as itself, as IBrickMetaInfoService and
                // as IInitializable. Being IInitializable makes the container call its Initialize
                // after building. It is not bound as IDisposable in this branch, so this container
                // never disposes it.
                Container.Bind<BLBrickMetaInfoManager>().AsSingle().NonLazy();
                Container.Bind<IBrickMetaInfoService>().To<BLBrickMetaInfoManager>().AsSingle();
                Container.Bind<IInitializable>().To<BLBrickMetaInfoManager>().AsSingle();
            }
            else
            {
                // FromInstance hands out the existing manager as it is. The container neither
                // constructs it nor calls Initialize on it again.
                Container.Bind<BLBrickMetaInfoManager>().FromInstance(metaInfo);
                Container.Bind<IBrickMetaInfoService>().FromInstance(metaInfo);
                // Binding it as IDisposable makes this container dispose the reused manager when
                // the container is torn down.
                Container.Bind<System.IDisposable>().FromInstance(metaInfo);
            }
            // Backend API configuration carrying the access token, bound to its interfaces and
            // itself.
            Container.BindInterfacesAndSelfTo<StudioBFFAPIConfigurationWithToken>().AsSingle();
            // Preferences: read back from the player prefs as the program starts.
            var preferences = new Preferences();
            // One Preferences object is built when this method runs. Its Appearance and NPSConfig
            // values are read at once and bound as instances, so if those properties later return
            // other objects, the container still hands out the ones read here.
            Container.Bind<Preferences>().FromInstance(preferences).AsSingle();
            Container.Bind<Script.Preference.IAppearancePreferences>().FromInstance(preferences.Appearance).AsSingle();
            // The survey's settings, given the external links that hold its addresses.
            Container.Bind<NPSSurveyConfig>().FromInstance(preferences.NPSConfig).AsSingle();
            // Connectivity preferences come from the physics preferences service, not from the
            // Preferences object.
            Container.Bind<Studio.Connectivity.IConnectivityPreferences>().To<Script.Physics.ConnectivityPreferencesService>().AsSingle();
            // Keyboard shortcuts: the shipped fixed ones merged with the user's build-mode map.
            Container.Bind<Studio.Application.RuntimeInfo.DataTypes.StudioMode>().FromInstance(Studio.Application.RuntimeInfo.DataTypes.StudioMode.BuildMode).AsSingle();
            // The shortcut asset from the inspector, bound as the container's only instance of
            // that type.
            Container.Bind<Script.Services.StaticKeyboardShortcutsScriptableObject>().FromInstance(_staticKeyboardShortcuts).AsSingle();
            // OptionalSubscriber allows the update signal to fire with no listener.
            Container.DeclareSignal<Studio.Application.Signals.KeyboardShortcutsUpdatedSignal>().OptionalSubscriber();
            // The shortcut map service is bound to its interfaces and its own type, as one
            // instance.
            Container.BindInterfacesAndSelfTo<Script.Services.KeyboardShortcutsMapService>().AsSingle();
            // Tooltips: one panel, shown by the tooltip service with the shortcut of the command.
            Container.BindFactory<Script.UI_Script.Toolkit.Views.TooltipPanel, Script.UI_Script.Toolkit.Views.TooltipPanel.Factory>()
                .FromMethod(c => c.Instantiate<Script.UI_Script.Toolkit.Views.TooltipPanel>(new object[] { ViewRoot(c, "TooltipPanel") }));
            // One tooltip service for the whole container, bound to its interfaces and itself.
            Container.BindInterfacesAndSelfTo<Script.Services.TooltipService>().AsSingle();

            // Views: each is built on a fresh clone of its layout under Resources/Views.
            Container.Bind<IViewRootFactory>().To<ViewRootFactory>().AsSingle();
            // AsTransient: every resolve of IShadowRoot gets its own ShadowRoot. The overlay
            // shadow root further down is transient too.
            Container.Bind<IShadowRoot>().To<ShadowRoot>().AsTransient();
            // Every dialog factory pairs a fresh root for Views/<name> with the caller's
            // InitializationData, and Zenject matches both to the dialog's constructor by type.
            Container.BindFactory<IOkayDialog.InitializationData, IOkayDialog, IOkayDialog.Factory>()
                .FromMethod((c, data) => c.Instantiate<OkayDialog>(ViewRoot(c, "OkayDialog"), data));
            Container.BindFactory<IOkayDialogWithCheckbox.InitializationData, IOkayDialogWithCheckbox, IOkayDialogWithCheckbox.Factory>()
                .FromMethod((c, data) => c.Instantiate<OkayDialogWithCheckbox>(ViewRoot(c, "OkayDialogWithCheckbox"), data));
            Container.BindFactory<IYesNoDialog.InitializationData, IYesNoDialog, IYesNoDialog.Factory>()
                .FromMethod((c, data) => c.Instantiate<YesNoDialog>(ViewRoot(c, "YesNoDialog"), data));
            Container.BindFactory<IConfirmationDialog.InitializationData, IConfirmationDialog, IConfirmationDialog.Factory>()
                .FromMethod((c, data) => c.Instantiate<ConfirmationDialog>(ViewRoot(c, "ConfirmationDialog"), data));
            // The loading overlay's only runtime argument is a plain string, passed on to its
            // constructor with the root.
            Container.BindFactory<string, ILoadingOverlayView, ILoadingOverlayView.Factory>()
                .FromMethod((c, text) => c.Instantiate<LoadingOverlayView>(ViewRoot(c, "LoadingOverlayView"), text));
            Container.BindFactory<IAboutDialogView.InitializationData, IAboutDialogView, IAboutDialogView.Factory>()
                .FromMethod((c, data) => c.Instantiate<AboutDialogView>(ViewRoot(c, "AboutDialogView"), data));
            Container.BindFactory<IDebugInfoDialogView.InitializationData, IDebugInfoDialogView, IDebugInfoDialogView.Factory>()
                .FromMethod((c, data) => c.Instantiate<DebugInfoDialogView>(ViewRoot(c, "DebugInfoDialogView"), data));
            Container.BindFactory<ILoginDialog.LoginInfo, ILoginDialog, ILoginDialog.Factory>()
                .FromMethod((c, info) => c.Instantiate<LoginDialog>(ViewRoot(c, "LoginDialog"), info));
            // No runtime data: the popup gets its root and the container's dependencies only.
            Container.BindFactory<ICriticalNotificationPopupView, ICriticalNotificationPopupView.Factory>()
                .FromMethod(c => c.Instantiate<CriticalNotificationPopupView>(ViewRoot(c, "CriticalNotificationPopupView")));
            Container.BindFactory<IUnityAnalyticsConsentView, IUnityAnalyticsConsentView.Factory>()
                .FromMethod(c => c.Instantiate<UnityAnalyticsConsentView>(ViewRoot(c, "UnityAnalyticsConsentView")));
            // The consent controller factory is the generic ControllerFactory, typed by the
            // consent view, the controller class and the view's factory.
            Container.BindFactory<Script.UI_Script.Toolkit.Controllers.IUnityAnalyticsConsentController, Script.UI_Script.Toolkit.Controllers.IUnityAnalyticsConsentController.Factory>()
                .FromFactory<Studio.UI.Factories.ControllerFactory<IUnityAnalyticsConsentView, Script.UI_Script.Toolkit.Controllers.UnityAnalyticsConsentController, IUnityAnalyticsConsentView.Factory>>();
            // Only URLOpener's interfaces are bound.
            Container.BindInterfacesTo<Script.Services.URLOpener>().AsSingle();
            Container.Bind<Studio.UI.Utility.IHTMLToVisualElementFormatter>().To<Script.UI_Script.Toolkit.StudioHTMLFormatter>().AsSingle();
            Container.Bind<Studio.UI.Animation.ITweenRunner>().To<Studio.UI.Animation.TweenRunner>().AsSingle();
            Container.Bind<IScrollSettings>().To<ScrollSettings>().AsSingle();
            // One request client for the container.
            Container.Bind<IRequestClient>().To<RequestClient>().AsSingle();
            // WithArguments passes the inspector's endpoints-map path to the service's
            // constructor.
            Container.BindInterfacesAndSelfTo<ExternalEndPointsMapService>().AsSingle().WithArguments(_externalEndPointsMapFilePath);
            Container.BindInterfacesAndSelfTo<AuthorizationAPI>().AsSingle();
            // Installs Zenject's signal bus into this container. The signals declared in this
            // method belong to the same container.
            SignalBusInstaller.Install(Container);
            // These three signals are declared without OptionalSubscriber, so firing them follows
            // the container's default rule for signals with no listener.
            Container.DeclareSignal<Studio.Application.Signals.LoginStateChangedSignal>();
            Container.DeclareSignal<Studio.Application.Signals.NewPartsDownloadedSignal>();
            Container.DeclareSignal<Studio.Application.Signals.UnityAnalyticsDataDeletionRequestedSignal>();
            // The sign-in SDK starts with the program; its services come from its root.
            LEGO.IntegrationSDK.LEGORoot.Initialize();
            // LEGORoot.Initialize must run first. These three bindings read the root's session, ID
            // service and profile service at install time and bind those objects as fixed
            // instances.
            Container.Bind<LEGO.IntegrationSDK.LEGOID.ISession>().FromInstance(LEGO.IntegrationSDK.LEGORoot.session).AsSingle();
            Container.Bind<LEGO.IntegrationSDK.LEGOID.ILEGOIDService>().FromInstance(LEGO.IntegrationSDK.LEGORoot.legoIdService).AsSingle();
            Container.Bind<LEGO.IntegrationSDK.LEGOID.Profile.IProfileService>().FromInstance(LEGO.IntegrationSDK.LEGORoot.profileService).AsSingle();
            // The access-token service and the web APIs after it are single instances bound to
            // their interfaces and their own types.
            Container.BindInterfacesAndSelfTo<BffAccessTokenService>().AsSingle();
            Container.BindInterfacesAndSelfTo<ContentAPI>().AsSingle();
            Container.Bind<Script.Services.IExternalLinksService>().To<Script.Services.ExternalLinksService>().AsSingle();
            Container.BindInterfacesAndSelfTo<StatusAPI>().AsSingle();
            Container.BindInterfacesAndSelfTo<LEGOSetsAPI>().AsSingle();
            Container.BindInterfacesAndSelfTo<ItemInfoAPI>().AsSingle();
            Container.BindInterfacesAndSelfTo<PriceGuideAPI>().AsSingle();
            Container.BindInterfacesAndSelfTo<GalleryModelAPI>().AsSingle();
            Container.Bind<Services.GalleryModelUploader.IGalleryModelUploaderService>().To<Services.GalleryModelUploader.GalleryModelUploaderService>().AsSingle();
            // Home screen: its preferences, the gallery, featured items, inventories and the texture caches.
            Container.Bind<Script.Preference.IHomeScreenPreferences>().To<Script.Preference.HomeScreenPreferences>().AsSingle();
            // The home screen's preference objects are plain lazy singletons, created on first
            // resolve.
            Container.Bind<Script.Preference.IHomeScreenGalleryPreferences>().To<Script.Preference.HomeScreenGalleryPreferences>().AsSingle();
            Container.Bind<Script.Preference.IDismissedFeaturedItemPreferences>().To<Script.Preference.DismissedFeaturedItemPreferences>().AsSingle();
            Container.Bind<Script.Services.IGalleryModelService>().To<Script.Services.GalleryModelService>().AsSingle();
            Container.Bind<Script.Services.GalleryCategoryService.IGalleryCategoryService>().To<Script.Services.GalleryCategoryService.GalleryCategoryService>().AsSingle();
            Container.Bind<Script.Services.FeaturedItems.IFeaturedItemService>().To<Script.Services.FeaturedItems.FeaturedItemService>().AsSingle();
            Container.Bind<Script.Services.Inventory.IInventoryService>().To<Script.Services.Inventory.InventoryService>().AsSingle();
            Container.Bind<Script.Services.Info.IAppLaunchIDService>().To<Script.Services.Info.AppLaunchIDService>().AsSingle();
            // WebTextureCache is bound twice, for two uses. BindInterfacesTo gives one shared
            // cache to whatever resolves its interfaces, while the IWebCache<Texture2D> factory
            // below makes a new cache on every Create. The home-screen controllers receive a cache
            // as an argument, so their callers choose between the two.
            Container.BindInterfacesTo<Script.Services.WebTextureCache>().AsSingle();
            Container.BindFactory<Script.Services.IWebCache<Texture2D>, Script.Services.IWebCache<Texture2D>.Factory>().To<Script.Services.WebTextureCache>();
            Container.Bind<Script.Services.VideoPlayback.IPlayingVideoFactory<RenderTexture>>().To<Script.Services.VideoPlayback.VideoOnRenderTextureFactory>().AsSingle();
            // Adds the home screen's bindings to this same container. Those bindings use the
            // IViewRootFactory and the signal bus bound above.
            HomeScreenInstaller.Install(Container);
            // Set import: the replacement suggestions and choices, the replace dialog's controllers, the success dialog and the import
            // (the build-mode scene adds the import methods).
            Container.Bind<Script.Preference.ILEGOSetPartReplacementPreferences>().To<Script.Preference.LEGOSetPartReplacementPreferences>().AsSingle();
            Container.Bind<Script.Services.LEGOSetImport.IPartReplacementService>().To<Script.Services.LEGOSetImport.PartReplacementService>().AsSingle();
            // The replace controller takes a list of set parts and a list of strings from the
            // caller.
            Container.BindFactory<System.Collections.Generic.IReadOnlyList<Script.Services.LEGOSetImport.LEGOSetPartInfo>, System.Collections.Generic.IReadOnlyList<string>, Script.Services.LEGOSetImport.ILEGOSetPartReplaceController, Script.Services.LEGOSetImport.ILEGOSetPartReplaceController.Factory>()
                .To<Script.UI_Script.Toolkit.Controllers.LEGOSetImporter.LEGOSetPartReplaceController>();
            // Each replacement row controller takes the row's view as its runtime argument.
            Container.BindFactory<Script.UI_Script.Toolkit.Views.LEGOSetImporter.IReplacementItemViewComponent, Script.UI_Script.Toolkit.Controllers.LEGOSetImporter.IReplacementItemController, Script.UI_Script.Toolkit.Controllers.LEGOSetImporter.IReplacementItemController.Factory>()
                .To<Script.UI_Script.Toolkit.Controllers.LEGOSetImporter.ReplacementItemController>();
            // The replace dialog's view: its rows, each row's dropdown of replacements and their items, with part thumbnails and Part Designer.
            Container.BindFactory<Script.UI_Script.Toolkit.Views.LEGOSetImporter.ILEGOSetPartReplaceView, Script.UI_Script.Toolkit.Views.LEGOSetImporter.ILEGOSetPartReplaceView.Factory>()
                .FromMethod(c => c.Instantiate<Script.UI_Script.Toolkit.Views.LEGOSetImporter.LEGOSetPartReplaceView>(new object[] { ViewRoot(c, "LEGOSetPartReplaceView") }));
            // Rows, dropdowns and part items use Layout, a raw cloned VisualElement, not a root
            // from the view-root factory.
            Container.BindFactory<Script.UI_Script.Toolkit.Views.LEGOSetImporter.IReplacementItemViewComponent.InitializationData, Script.UI_Script.Toolkit.Views.LEGOSetImporter.ReplacementItemViewComponent, Script.UI_Script.Toolkit.Views.LEGOSetImporter.ReplacementItemViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<Script.UI_Script.Toolkit.Views.LEGOSetImporter.ReplacementItemViewComponent>(Layout("ReplacementItemViewComponent"), data));
            Container.BindFactory<Script.UI_Script.Toolkit.Views.LEGOSetImporter.IReplacePartsDropdown.InitializationData, Script.UI_Script.Toolkit.Views.LEGOSetImporter.IReplacePartsDropdown, Script.UI_Script.Toolkit.Views.LEGOSetImporter.IReplacePartsDropdown.Factory>()
                .FromMethod((c, data) => c.Instantiate<Script.UI_Script.Toolkit.Views.LEGOSetImporter.ReplacePartsDropdown>(Layout("ReplacePartsDropdown"), data));
            Container.BindFactory<Script.UI_Script.Toolkit.Views.LEGOSetImporter.PartItemData, Script.UI_Script.Toolkit.Views.LEGOSetImporter.PartItemViewComponent, Script.UI_Script.Toolkit.Views.LEGOSetImporter.PartItemViewComponent.Factory>()
                .FromMethod((c, data) => c.Instantiate<Script.UI_Script.Toolkit.Views.LEGOSetImporter.PartItemViewComponent>(Layout("PartItemViewComponent"), data));
            // The dropdown container factory has no runtime argument and no layout clone.
            Container.BindFactory<Studio.UI.Dropdown.CustomDropdownContainer, Studio.UI.Dropdown.CustomDropdownContainer.Factory>();
            Container.Bind<Script.Services.IThumbnailGenerator>().To<Script.Services.ThumbnailGenerator>().AsSingle();
            // The Part Designer's working folder and its path file both sit under the persistent
            // data path. Only the service's interfaces are bound.
            Container.BindInterfacesTo<Script.Services.PartDesignerService>().AsSingle()
                .WithArguments(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "PartDesigner"), System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "PartDesignerPath.txt"));
            // For each controller, the success factory first builds a new view on a fresh root,
            // then the controller with the set number and that view, so no two success dialogs
            // share a view.
            Container.BindFactory<string, Script.UI_Script.Toolkit.Controllers.LEGOSetImporter.ILEGOSetImportSuccessController, Script.UI_Script.Toolkit.Controllers.LEGOSetImporter.ILEGOSetImportSuccessController.Factory>()
                .FromMethod((c, setNumber) => c.Instantiate<Script.UI_Script.Toolkit.Controllers.LEGOSetImporter.LEGOSetImportSuccessController>(setNumber,
                    c.Instantiate<Script.UI_Script.Toolkit.Views.LEGOSetImporter.LEGOSetImportSuccessView>(ViewRoot(c, "LEGOSetImportSuccessView"))));
            Container.Bind<Script.Services.LEGOSetImport.ILEGOSetImportService>().To<Script.Services.LEGOSetImport.LEGOSetImportService>().AsSingle();
            // The inspector's search preferences asset, bound to its interfaces only.
            Container.BindInterfacesTo<Script.Preference.LEGOSetSearchPreferences>().FromInstance(_legoSetSearchPreferences).AsSingle();
            Container.Bind<Script.Services.IThirdPartyServicesStatusService>().To<Script.Services.ThirdPartyServicesStatusService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.LoginStartupService>().AsSingle();
            // Data updates from the update server; <AppDirectory>/TestServer2.txt names another server.
            Container.BindInterfacesAndSelfTo<Studio.Application.Services.DataManagement.NetworkFileService>().AsSingle();
            // IfNotBound skips this when StudioPathInfoManager already has a binding, so an
            // existing binding wins. Otherwise the process-wide Instance is used.
            Container.Bind<StudioPathInfoManager>().FromInstance(StudioPathInfoManager.Instance).AsSingle().IfNotBound();
            Container.BindInterfacesAndSelfTo<Studio.Application.Services.DataManagement.PartsUpdateService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Studio.Application.Services.DataManagement.ReplaceInfoUpdateService>().AsSingle();
            // Both arguments are worked out at install time: the contest address from
            // ContestInfoURL, which may read a file, and the ContestPalette folder under the app
            // data directory. Resolving AppDirectory and AppDataDirectory here needs both to be
            // resolvable when this line runs, because this method binds neither.
            Container.BindInterfacesAndSelfTo<Studio.Application.Services.DataManagement.ContestPaletteUpdateService>().AsSingle()
                .WithArguments(ContestInfoURL(Container.Resolve<Script.Supports.StudioPath.AppDirectory>().Path),
                    System.IO.Path.Combine(Container.Resolve<Script.Supports.StudioPath.AppDataDirectory>().Path, "ContestPalette"));
            // Palettes: official and red-data parts, the palette factories and the palette database, which loads every palette at start.
            Container.BindInterfacesAndSelfTo<PartnerTool.OfficialBricks.OfficialPartsService>().AsSingle();
            Container.BindInterfacesAndSelfTo<PartnerTool.OfficialBricks.OfficialPartsLoader>().AsSingle();
            Container.BindInterfacesAndSelfTo<PartnerTool.OfficialBricks.OfficialPartsVersionChecker>().AsSingle();
            Container.Bind<PartnerTool.PartnerToolBackend.IPartnerToolConfigFileIOService>().To<PartnerTool.PartnerToolBackend.PartnerToolConfigFileIOService>().AsSingle();
            // The config is obtained by calling ReadConfigFileFromSystem on the resolved IO
            // service the first time it is needed. AsSingle then keeps that one result.
            Container.Bind<PartnerTool.PartnerToolBackend.IPartnerToolConfig>().FromResolveGetter<PartnerTool.PartnerToolBackend.IPartnerToolConfigFileIOService>(s => s.ReadConfigFileFromSystem()).AsSingle();
            Container.Bind<PartnerTool.PartnerToolBackend.IPartnerToolApi>().To<PartnerTool.PartnerToolBackend.PartnerToolApi>().AsSingle();
            // IfNotBound keeps any updater binding made before this line.
            Container.Bind<PartnerTool.OfficialBricks.IOfficialPartsUpdater>().To<PartnerTool.OfficialBricks.OfficialPartsUpdater>().AsSingle().IfNotBound();
            Container.BindInterfacesAndSelfTo<PartnerTool.RedData.RedDataPartsService>().AsSingle();
            Container.BindInterfacesAndSelfTo<PartnerTool.RedData.RedDataPartsLoader>().AsSingle();
            // Bucket factories take no input. Palette factories take a bucket plus its
            // initialization data.
            Container.BindFactory<Bucket, Bucket_Factory>();
            Container.BindFactory<Bucket, Script.Bucket.BrickPaletteInitializationData, BrickPalette, Script.Bucket.BrickPalette_Factory>();
            // StudioPathInfoManager.Instance is read here directly, at install time. The
            // MyCollection path is joined by plain concatenation with no separator added: if
            // BucketFolderDirectory were x/Buckets/, the path would be x/Buckets/MyCollection. The
            // palette database is eager.
            Container.BindInterfacesAndSelfTo<PaletteDataBase>().AsSingle()
                .WithArguments(StudioPathInfoManager.ContestPaletteDirectory, StudioPathInfoManager.Instance.BucketFolderDirectory + "MyCollection").NonLazy();
            Container.Bind<BucketLibrary>().AsSingle().NonLazy();
            // Colour finder: the official colours by family, with search and the legacy toggle.
            Container.Bind<Studio.View.Overlay.IOverlayShadowRoot>().To<ShadowRoot>().AsTransient();
            Container.BindFactory<Studio.Startup.UIInstallers.IColorFinderOfficialColorsView, Studio.Startup.UIInstallers.IColorFinderOfficialColorsView.Factory>()
                .FromMethod(c => c.Instantiate<Studio.Startup.UIInstallers.ColorFinderOfficialColorsView>(ViewRoot(c, "ColorFinderOfficialColorsView")));
            // One colour finder controller serves every request for IColorFinder.
            Container.Bind<IColorFinder>().To<Script.PartnerTool.UI.ColorFinderOfficialColors.ColorFinderOfficialColorsController>().AsSingle();
            Container.BindFactory<Script.UI_Script.PopUpDialog.YesNoDialogInitializationData, Script.UI_Script.PopUpDialog.YesNoDialogWithDontShowAgainCheckBox, Script.UI_Script.PopUpDialog.YesNoDialogWithDontShowAgainCheckBox_Factory>()
                .FromMethod((c, data) => c.Instantiate<Script.UI_Script.PopUpDialog.YesNoDialogWithDontShowAgainCheckBox>(ViewRoot(c, "YesNoDialogWithDontShowAgainCheckBox"), data));
            // My Collection palette: the signed-in user's parts, kept in step on sign-in and sign-out.
            Container.BindInterfacesAndSelfTo<MyInventoryAPI>().AsSingle();
            // One overlay panel root shared by the pop-up dialogs that resolve it.
            Container.Bind<Script.UI_Script.PopUpDialog.OverlayShadowPanelRoot>().AsSingle();
            Container.BindFactory<Script.UI_Script.PopUpDialog.YesNoDialogInitializationData, Script.UI_Script.PopUpDialog.YesNoLearnMoreDialog, Script.UI_Script.PopUpDialog.YesNoLearnMoreDialog_Factory>()
                .FromMethod((c, data) => c.Instantiate<Script.UI_Script.PopUpDialog.YesNoLearnMoreDialog>(ViewRoot(c, "YesNoLearnMoreDialog"), data));
            Container.BindFactory<Script.UI_Script.PopUpDialog.YesNoDialogInitializationData, Script.UI_Script.PopUpDialog.YesNoDialogStyle2, Script.UI_Script.PopUpDialog.YesNoDialogStyle2_Factory>()
                .FromMethod((c, data) => c.Instantiate<Script.UI_Script.PopUpDialog.YesNoDialogStyle2>(ViewRoot(c, "YesNoDialogStyle2"), data));
            // The palette service gets a fixed web address string as its constructor argument.
            Container.BindInterfacesAndSelfTo<Script.Services.MyCollectionPartsPaletteService>().AsSingle().WithArguments("https://studio.example/help/my-collection-parts");
            // OptionalSubscriber lets the home screen's closed signal fire unheard.
            Container.DeclareSignal<Studio.Application.Signals.HomeScreenClosedSignal>().OptionalSubscriber();
            // The start-up sequence (UnityConfiguration): consent, versions, critical notifications, analytics.
            Container.Bind<Script.Preference.IUnityAnalyticsPreferences>().FromInstance(_unityAnalyticsPreferences).AsSingle();
            // The analytics service is the Unity Services Instance as it stands when this line
            // runs.
            Container.Bind<Unity.Services.Analytics.IAnalyticsService>().FromInstance(Unity.Services.Analytics.AnalyticsService.Instance).AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.UnityAnalyticsService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.PriviNex.Analytics.StudioAnalyticsService>().AsSingle();
            // Usage events from pages that are not injected (the appearance page), and the modifier keys connectivity reads.
            Container.Bind<Script.PriviNex.Analytics.EventTrackingHelper>().AsSingle().NonLazy();
            // The keyboard input service is what connectivity code receives as IConnectivityInput.
            Container.Bind<Studio.Connectivity.IConnectivityInput>().To<Script.Supports.KeyboardInputService>().AsSingle();
            Container.Bind<Script.Patcher.IStudioVersionInfoService>().To<Script.Patcher.StudioVersionInfoService>().AsSingle();
            Container.Bind<Script.Services.Info.IAppVersionService>().To<Script.Services.Info.AppVersionService>().AsSingle();
            Container.Bind<Script.Services.Info.ISystemInfoService>().To<Script.Services.Info.SystemInfoService>().AsSingle();
            Container.Bind<Script.Preference.ICriticalNotificationPreferences>().To<Script.Preference.CriticalNotificationPreferences>().AsSingle();
            Container.Bind<Script.Services.ICriticalNotificationService>().To<Script.Services.CriticalNotificationService>().AsSingle();
            // The notification controller factory takes the notification's data and builds its
            // popup through ICriticalNotificationPopupView.Factory.
            Container.BindFactory<Script.UI_Script.Toolkit.Controllers.ICriticalNotificationController.InitializationData, Script.UI_Script.Toolkit.Controllers.ICriticalNotificationController, Script.UI_Script.Toolkit.Controllers.ICriticalNotificationController.Factory>()
                .FromFactory<Studio.UI.Factories.ControllerFactory<Script.UI_Script.Toolkit.Controllers.ICriticalNotificationController.InitializationData, ICriticalNotificationPopupView, Script.UI_Script.Toolkit.Controllers.CriticalNotificationController, ICriticalNotificationPopupView.Factory>>();
            Container.Bind<Script.Services.IStudioPartRevisionInfoService>().To<Script.Services.StudioPartRevisionInfoService>().AsSingle();
            // Declared without OptionalSubscriber, like the login and download signals.
            Container.DeclareSignal<Studio.Application.Signals.ApplicationStartSignal>();
            // Tracking: the application start sent as a Snowplow event to the collector that the backend's analytics configuration names.
            Container.BindInterfacesAndSelfTo<AnalyticsAPI>().AsSingle();
            // The inspector's stored user info asset, bound as an instance.
            Container.Bind<Script.Preference.IStoredUserInfoPreference>().FromInstance(_storedUserInfoPreference).AsSingle();
            Container.Bind<Studio.Snowplow.Tracking.IConfigurationProvider>().To<Script.Services.Tracking.TrackingConfigurationProvider>().AsSingle();
            Container.Bind<Studio.Snowplow.Tracking.ITracking>().To<Studio.Snowplow.Tracking.SnowplowTracking>().AsSingle();
            // Exactly one signal mapper, the application-start one, and one context enricher are
            // bound here.
            Container.Bind<Studio.Application.Mapping.StudioSnowplowTracking.ISignalToTrackingContextMapper>().To<Script.Services.Tracking.SignalMapper.ApplicationStartMapper>().AsSingle();
            Container.Bind<Studio.Application.Services.StudioSnowplowTracking.Enricher.ITrackingContextEnricher>().To<Script.Services.Tracking.Enricher.ExperienceContextEnricher>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.Tracking.LEGOSnowplowTrackingService>().AsSingle();
            // Feedback prompts: what was answered, and the prompt's view (the build-mode scene binds the services).
            Container.Bind<Script.Preference.IFeedbackNotificationPreferences>().To<Script.Preference.FeedbackNotificationPreferences>().AsSingle();
            Container.BindFactory<IFeedbackNotificationView.InitializationData, IFeedbackNotificationView, IFeedbackNotificationView.Factory>()
                .FromMethod((c, data) => c.Instantiate<FeedbackNotificationView>(ViewRoot(c, "FeedbackNotificationView"), data));
            // The PlayerPrefs storage is bound to its interfaces only.
            Container.BindInterfacesTo<Studio.PreferencesFramework.PlayerPrefsPreferenceStorage>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.ActivityTracking.General.ReportShowHomeScreenSettingOnce>().AsSingle();
            // Bound under its concrete type, as the inspector's instance.
            Container.Bind<Script.Preference.YesNoDialogDontShowAgainPreferences>().FromInstance(_yesNoDialogDontShowAgainPreferences).AsSingle();
            Container.Bind<Script.Services.IPriviNexLoginDialogService>().To<Script.Services.PriviNexLoginDialogService>().AsSingle();
            // Converters: LDD and LXFML files opened as LDraw models, LXFML 9.0 Lite export.
            Container.Bind<LDDToLDrawConvert.ILDDToLDrawConverter>().To<LDDToLDrawConvert.LDDToLDrawConverter>().AsSingle();
            // The mapping, part conversion and LXFML converter services are lazy singletons behind
            // their interfaces.
            Container.Bind<PartnerTool.LxfmlSupport.ICommunityLDrawMappingService>().To<PartnerTool.LxfmlSupport.CommunityLDrawMappingService>().AsSingle();
            Container.Bind<PartnerTool.LxfmlSupport.ILDrawPartLxfmlConversionService>().To<PartnerTool.LxfmlSupport.LDrawPartLxfmlConversionService>().AsSingle();
            Container.Bind<PartnerTool.LxfmlSupport.ILxfmlConverter>().To<PartnerTool.LxfmlSupport.LxfmlConverter>().AsSingle();
            // ILDrawConverter resolves to the 9.0 converter.
            Container.Bind<LEGOModelImporter.ILDrawConverter>().To<PartnerTool.LxfmlSupport.LDrawConverter_V90>().AsSingle();
            // The LXFML export popup: the version chosen is kept in the model export preferences.
            Container.Bind<Script.Preference.IModelExportPreferences>().FromInstance(_modelExportPreferences).AsSingle();
            // Each Create builds a new export popup on a fresh root, passed as its only extra
            // argument.
            Container.BindFactory<Script.UI_Script.Toolkit.Views.ExportLxfmlPopupView, Script.UI_Script.Toolkit.Views.ExportLxfmlPopupView.Factory>()
                .FromMethod(c => c.Instantiate<Script.UI_Script.Toolkit.Views.ExportLxfmlPopupView>(new object[] { ViewRoot(c, "ExportLxfmlPopupView") }));
            // Exports (OBJ, Collada) and wanted lists: part-out, conversion, upload.
            Container.Bind<Script.Services.IObjSceneWriter>().To<Script.Services.ObjSceneWriter>().AsSingle();
            // The part-out, conversion and upload services are lazy singletons behind their
            // interfaces.
            Container.Bind<Script.Services.WantedLists.IPartOutService>().To<Script.Services.WantedLists.PartOutService>().AsSingle();
            Container.Bind<Script.UI_Script.Exporter.IColladaExportJobFactory>().To<Script.UI_Script.Exporter.ColladaExportJobFactory>().AsSingle();
            Container.Bind<Script.Services.ColladaExport.IColladaExportService>().To<Script.Services.ColladaExport.ColladaExportService>().AsSingle();
            Container.Bind<Script.Services.WantedLists.IWantedListConverter>().To<Script.Services.WantedLists.WantedListConverter>().AsSingle();
            Container.BindInterfacesAndSelfTo<WantedListAPI>().AsSingle();
            Container.Bind<Script.Services.WantedLists.IWantedListUploadService>().To<Script.Services.WantedLists.WantedListUploadService>().AsSingle();
            // The try-again dialog is made by TryAgainWindow's static Instantiate from the data's
            // Content and Title, outside the container, so nothing is injected into it.
            Container.BindFactory<Script.UI_Script.PopUpDialog.ITryAgainDialog.InitializationData, Script.UI_Script.PopUpDialog.ITryAgainDialog, Script.UI_Script.PopUpDialog.ITryAgainDialog.Factory>()
                .FromMethod((c, data) => TryAgainWindow.Instantiate(data.Content, data.Title));
            // Bound under its concrete type and created on first resolve.
            Container.Bind<Ins_PageDesignZoomController>().AsSingle();
        }

        /// <summary>
        /// The contest list beside the other update folders of the update server.
        /// </summary>
        private static string ContestInfoURL(string appDirectory)
        {
            // Uses the trimmed text of TestServer2.txt in appDirectory when that file exists,
            // otherwise the built-in default server. A read failure propagates out of
            // InstallBindings.
            var testServerFile = System.IO.Path.Combine(appDirectory, "TestServer2.txt");
            var server = System.IO.File.Exists(testServerFile) ? System.IO.File.ReadAllText(testServerFile).Trim() : "https://updates.example/Studio2.0";
            // Keeps everything up to and including the last slash and appends
            // Contest/ContestInfo.json. A server of a/b/Studio gives a/b/Contest/ContestInfo.json,
            // and one ending in a slash keeps all of it. One with no slash gives just
            // Contest/ContestInfo.json, because LastIndexOf returns -1 and the prefix is empty.
            return server.Substring(0, server.LastIndexOf('/') + 1) + "Contest/ContestInfo.json";
        }

        /// <summary>
        /// Shared by the dialog and view factories. It runs only when a factory creates a view,
        /// after installation, so it does not matter where in InstallBindings IViewRootFactory is
        /// bound.
        /// </summary>
        private static IViewRoot ViewRoot(DiContainer container, string layoutName)
        {
            // IViewRootFactory is resolved again on every call and asked for a new root for
            // Views/<layoutName>.
            return container.Resolve<IViewRootFactory>().Create("Views/" + layoutName);
        }

        /// <summary>
        /// Loads Views/&lt;layoutName&gt; from Resources and returns a new clone on every call, for
        /// components that take a raw VisualElement instead of a view root.
        /// </summary>
        private static UnityEngine.UIElements.VisualElement Layout(string layoutName)
        {
            // If the asset is missing, Load returns null and CloneTree throws when the factory
            // runs.
            return Resources.Load<UnityEngine.UIElements.VisualTreeAsset>("Views/" + layoutName).CloneTree();
        }
    }
}
