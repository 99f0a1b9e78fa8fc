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
        [SerializeField]
        private DynamicPathBase _externalEndPointsMapFilePath;

        public override void InstallBindings()
        {
            Container.Bind<IFileSystemService>().FromInstance(FileSystemService.Instance).AsSingle();
            // LDraw core: feature flags (none on), part folders, the part path index and the colour table.
            Container.Bind<Script.FeatureManagement.IFeatureFlags>().FromInstance(new Script.FeatureManagement.FeatureFlags(new Studio.DataModel.Info.OptionalFeature[0])).AsSingle();
            Container.Bind<CustomPartsManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<Script.Supports.NewPartsUpdatePathList>().AsSingle().NonLazy();
            Container.Bind<LDrawPathLibrary>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PartnerColorLibrary>().AsSingle();
            // Physics data: the parts catalogue, the file readers and the connectivity and collider databases.
            Container.BindInterfacesAndSelfTo<PartIdInfoManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<Studio.Connectivity.PhysicsFileReaderQueue>().AsSingle();
            Container.Bind<Studio.Connectivity.PhysicsFileReaderMap>().AsSingle();
            Container.Bind<Studio.Application.Services.Physics.IPhysicsLoadingService>().To<Studio.Application.Services.Physics.PhysicsLoadingService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Physics.ConnectivityDatabaseService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Physics.ColliderDatabaseService>().AsSingle();
            // Model core: the loaded file and the model library, which reads parts on its own thread.
            Container.BindInterfacesAndSelfTo<Script.Services.LoadedFileService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ModelLibrary>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<BLBrickMetaInfoManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<StudioBFFAPIConfigurationWithToken>().AsSingle();
            // Preferences: read back from the player prefs as the program starts.
            var preferences = new Preferences();
            Container.Bind<Preferences>().FromInstance(preferences).AsSingle();
            Container.Bind<Script.Preference.IAppearancePreferences>().FromInstance(preferences.Appearance).AsSingle();
            Container.Bind<Studio.Connectivity.IConnectivityPreferences>().To<Script.Physics.ConnectivityPreferencesService>().AsSingle();

            // Views: each is built on a fresh clone of its layout under Resources/Views.
            Container.Bind<IViewRootFactory>().To<ViewRootFactory>().AsSingle();
            Container.Bind<IShadowRoot>().To<ShadowRoot>().AsTransient();
            Container.BindFactory<IOkayDialog.InitializationData, IOkayDialog, IOkayDialog.Factory>()
                .FromMethod((c, data) => c.Instantiate<OkayDialog>(ViewRoot(c, "OkayDialog"), data));
            Container.BindFactory<IOkayDialogWithCheckbox.InitializationData, IOkayDialogWithCheckbox, IOkayDialogWithCheckbox.Factory>()
                .FromMethod((c, data) => c.Instantiate<OkayDialogWithCheckbox>(ViewRoot(c, "OkayDialogWithCheckbox"), data));
            Container.BindFactory<IYesNoDialog.InitializationData, IYesNoDialog, IYesNoDialog.Factory>()
                .FromMethod((c, data) => c.Instantiate<YesNoDialog>(ViewRoot(c, "YesNoDialog"), data));
            Container.BindFactory<IConfirmationDialog.InitializationData, IConfirmationDialog, IConfirmationDialog.Factory>()
                .FromMethod((c, data) => c.Instantiate<ConfirmationDialog>(ViewRoot(c, "ConfirmationDialog"), data));
            Container.BindFactory<string, ILoadingOverlayView, ILoadingOverlayView.Factory>()
                .FromMethod((c, text) => c.Instantiate<LoadingOverlayView>(ViewRoot(c, "LoadingOverlayView"), text));
            Container.BindFactory<IAboutDialogView.InitializationData, IAboutDialogView, IAboutDialogView.Factory>()
                .FromMethod((c, data) => c.Instantiate<AboutDialogView>(ViewRoot(c, "AboutDialogView"), data));
            Container.BindFactory<IDebugInfoDialogView.InitializationData, IDebugInfoDialogView, IDebugInfoDialogView.Factory>()
                .FromMethod((c, data) => c.Instantiate<DebugInfoDialogView>(ViewRoot(c, "DebugInfoDialogView"), data));
            Container.BindFactory<ILoginDialog.LoginInfo, ILoginDialog, ILoginDialog.Factory>()
                .FromMethod((c, info) => c.Instantiate<LoginDialog>(ViewRoot(c, "LoginDialog"), info));
            Container.BindFactory<ICriticalNotificationPopupView, ICriticalNotificationPopupView.Factory>()
                .FromMethod(c => c.Instantiate<CriticalNotificationPopupView>(ViewRoot(c, "CriticalNotificationPopupView")));
            Container.BindFactory<IUnityAnalyticsConsentView, IUnityAnalyticsConsentView.Factory>()
                .FromMethod(c => c.Instantiate<UnityAnalyticsConsentView>(ViewRoot(c, "UnityAnalyticsConsentView")));
            Container.BindFactory<Script.UI_Script.Toolkit.Controllers.IUnityAnalyticsConsentController, Script.UI_Script.Toolkit.Controllers.IUnityAnalyticsConsentController.Factory>()
                .FromFactory<Studio.UI.Factories.ControllerFactory<IUnityAnalyticsConsentView, Script.UI_Script.Toolkit.Controllers.UnityAnalyticsConsentController, IUnityAnalyticsConsentView.Factory>>();
            Container.BindInterfacesTo<Script.Services.URLOpener>().AsSingle();
            Container.Bind<Studio.UI.Utility.IHTMLToVisualElementFormatter>().To<Script.UI_Script.Toolkit.StudioHTMLFormatter>().AsSingle();
            Container.Bind<Studio.UI.Animation.ITweenRunner>().To<Studio.UI.Animation.TweenRunner>().AsSingle();
            Container.Bind<IScrollSettings>().To<ScrollSettings>().AsSingle();
            Container.Bind<IRequestClient>().To<RequestClient>().AsSingle();
            Container.BindInterfacesAndSelfTo<ExternalEndPointsMapService>().AsSingle().WithArguments(_externalEndPointsMapFilePath);
            Container.BindInterfacesAndSelfTo<AuthorizationAPI>().AsSingle();
            SignalBusInstaller.Install(Container);
            Container.DeclareSignal<Studio.Application.Signals.LoginStateChangedSignal>();
            Container.DeclareSignal<Studio.Application.Signals.NewPartsDownloadedSignal>();
            Container.DeclareSignal<Studio.Application.Signals.UnityAnalyticsDataDeletionRequestedSignal>();
            // The sign-in SDK starts with the program; its services come from its root.
            LEGO.IntegrationSDK.LEGORoot.Initialize();
            Container.Bind<LEGO.IntegrationSDK.LEGOID.ISession>().FromInstance(LEGO.IntegrationSDK.LEGORoot.session).AsSingle();
            Container.Bind<LEGO.IntegrationSDK.LEGOID.ILEGOIDService>().FromInstance(LEGO.IntegrationSDK.LEGORoot.legoIdService).AsSingle();
            Container.Bind<LEGO.IntegrationSDK.LEGOID.Profile.IProfileService>().FromInstance(LEGO.IntegrationSDK.LEGORoot.profileService).AsSingle();
            Container.BindInterfacesAndSelfTo<BffAccessTokenService>().AsSingle();
            Container.BindInterfacesAndSelfTo<ContentAPI>().AsSingle();
            Container.Bind<Script.Services.IExternalLinksService>().To<Script.Services.ExternalLinksService>().AsSingle();
            Container.BindInterfacesAndSelfTo<StatusAPI>().AsSingle();
            Container.BindInterfacesAndSelfTo<LEGOSetsAPI>().AsSingle();
            Container.BindInterfacesAndSelfTo<ItemInfoAPI>().AsSingle();
            Container.BindInterfacesAndSelfTo<PriceGuideAPI>().AsSingle();
            Container.BindInterfacesAndSelfTo<GalleryModelAPI>().AsSingle();
            Container.Bind<Services.GalleryModelUploader.IGalleryModelUploaderService>().To<Services.GalleryModelUploader.GalleryModelUploaderService>().AsSingle();
            Container.Bind<Script.Services.IThirdPartyServicesStatusService>().To<Script.Services.ThirdPartyServicesStatusService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.LoginStartupService>().AsSingle();
            // Data updates from the update server; <AppDirectory>/TestServer2.txt names another server.
            Container.BindInterfacesAndSelfTo<Studio.Application.Services.DataManagement.NetworkFileService>().AsSingle();
            Container.Bind<StudioPathInfoManager>().FromInstance(StudioPathInfoManager.Instance).AsSingle().IfNotBound();
            Container.BindInterfacesAndSelfTo<Studio.Application.Services.DataManagement.PartsUpdateService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Studio.Application.Services.DataManagement.ReplaceInfoUpdateService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Studio.Application.Services.DataManagement.ContestPaletteUpdateService>().AsSingle()
                .WithArguments(ContestInfoURL(Container.Resolve<Script.Supports.StudioPath.AppDirectory>().Path),
                    System.IO.Path.Combine(Container.Resolve<Script.Supports.StudioPath.AppDataDirectory>().Path, "ContestPalette"));
        }

        /// <summary>
        /// The contest list beside the other update folders of the update server.
        /// </summary>
        private static string ContestInfoURL(string appDirectory)
        {
            var testServerFile = System.IO.Path.Combine(appDirectory, "TestServer2.txt");
            var server = System.IO.File.Exists(testServerFile) ? System.IO.File.ReadAllText(testServerFile).Trim() : "https://updates.example/Studio2.0";
            return server.Substring(0, server.LastIndexOf('/') + 1) + "Contest/ContestInfo.json";
        }

        private static IViewRoot ViewRoot(DiContainer container, string layoutName)
        {
            return container.Resolve<IViewRootFactory>().Create("Views/" + layoutName);
        }
    }
}
