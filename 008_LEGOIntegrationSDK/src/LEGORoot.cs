/*
 * Builds and tears down the SDK's shared services as static fields that other code reaches through
 * this class. Initialize does its work once per start: it loads setup data, creates settings
 * storage, an optional persistent AsyncProcessor, and the HTTP, native, configuration, screen,
 * avatar, profile, session, localization and authentication services, then initializes them in
 * order. Completion comes from InitLegoID, which the configuration manager's initialized or
 * updated events raise, or which is called directly on WebGL; it starts the account service and
 * then runs the registered callbacks once. Cleanup logs out, deletes the saved settings and cached
 * configuration files, and resets both flags so Initialize can run again.
 */
using System;
using System.Threading.Tasks;
using LEGO.IntegrationSDK.Base;
using LEGO.IntegrationSDK.Base.Configuration;
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.Base.Setup;
using LEGO.IntegrationSDK.LEGOID;
using LEGO.IntegrationSDK.LEGOID.AvatarService;
using LEGO.IntegrationSDK.LEGOID.Profile;
using LEGO.IntegrationSDK.Utils;
using UnityEngine;

namespace LEGO.IntegrationSDK
{
    public static class LEGORoot
    {
        public static ISettingsStorage settingsStorage;
        public static IHttpService httpService;
        public static IAvatarService avatarService;
        public static IProfileService profileService;
        public static ISession session;
        public static IAuthenticationProvider authenticationProvider;
        public static ScreenService screenService;
        public static AsyncProcessor asyncProcessor;

        /// <summary>
        /// With +=, the getter supplies the current delegate, the new handler is combined with it,
        /// and the setter receives the result. Before initialization that result replaces the
        /// stored delegate; afterwards it is invoked at once and not stored, so a late subscriber
        /// still runs.
        /// </summary>
        public static Action OnInitializeDone
        {
            get { return _OnInitializeDone; }
            set
            {
                if (_IsInitialized)
                {
                    value();
                    return;
                }

                _OnInitializeDone = value;
            }
        }

        public static LocalizationManager localizationManager;

        /// <summary>
        /// Guards InternalInit. It is set only at the end of a run that created every service, and
        /// Cleanup clears it.
        /// </summary>
        public static bool adacHasInitialized = false;
        public static Action serviceInitializationAction = null;

        private static Action _OnInitializeDone;
        /// <summary>
        /// Becomes true once completion has been raised, or directly when started from setup. It
        /// stops InitLegoID from running twice and switches the OnInitializeDone setter to
        /// immediate invocation.
        /// </summary>
        private static bool _IsInitialized = false;
        public static ConfigurationManager configurationManager;
        public static LEGOIDService legoIdService;

        // NativeWrapper
        private static NativeApiFactory nativeApiFactory;
        public static INativeAPI nativeAPI;

        private static bool _dontSpawnAsync;
        private static bool _fromSetup = false;

        /// <summary>
        /// The flags are stored before InternalInit reads them. A repeated call still overwrites
        /// them even though InternalInit then returns at its guard.
        /// </summary>
        public static void Initialize(bool DontSpawnAsync = false, bool fromSetup = false)
        {
            _dontSpawnAsync = DontSpawnAsync;
            _fromSetup = fromSetup;
            InternalInit(fromSetup);
        }


        /// <summary>
        /// Returns null when SetupData.UseLegoID is false. InitLegoID checks the same flag and
        /// Cleanup checks for null before using the result.
        /// </summary>
        private static LEGOIDService GetLEGOIdService()
        {
            if (!SetupData.UseLegoID)
            {
                return null;
            }

            return new EditorLEGOIDService();
        }

        private static void InternalInit(bool fromSetup = false)
        {
            if (adacHasInitialized)
            {
                return;
            }

            LEGODebugLogger.LegoDebug(LogCategory.Info, "internal init");

            LEGODebugLogger.LegoDebug(LogCategory.Info, "starting initializing");

            // Without loaded setup data the app is asked to quit. The return leaves every service
            // unset and the guard flag false, because Application.Quit does not stop the rest of
            // this method. A start from setup continues without the data.
            if (!SetupData.Load() && !_fromSetup)
            {
                Application.Quit();
                return;
            }

            settingsStorage = new SettingsStorage();
            settingsStorage.Initialize();

            // The AsyncProcessor is made before the services exist. Its Awake subscribes to
            // OnInitializeDone, and that handler reads screenService only when raised, by which
            // time it has been created below. With DontSpawnAsync no such object exists, so
            // nothing calls ScreenService.Update.
            if (!_dontSpawnAsync)
            {
                var asyncProcessorGameObject = new GameObject("AsyncProcessor");
                asyncProcessor = asyncProcessorGameObject.AddComponent<AsyncProcessor>();
            }

            // All services are constructed before any of them is initialized, so an Initialize
            // method that reads another of these static fields finds it set.
            httpService = new HttpService();
            nativeApiFactory = new NativeApiFactory();

            nativeAPI = nativeApiFactory.GetNativeApi();

            configurationManager = new ConfigurationManager();
            screenService = new ScreenService();
            avatarService = new AvatarService();
            profileService = new ProfileService();
            session = new Session();
            localizationManager = new LocalizationManager();
            authenticationProvider = new AuthenticationProvider();



            httpService.Initialize();



            configurationManager.Initialize();

            // Subscribed after Initialize returns, so InitLegoID reacts only to a later raise of
            // this event, not to one raised inside that call.
            configurationManager.OnInitializedDone += InitLegoID;

            avatarService.Initialize();
            profileService.Initialize();
            session.InitializeSession();
            authenticationProvider.Initialize();


            localizationManager.Initialize();

            legoIdService = GetLEGOIdService();

            if (!_fromSetup)
            {
                // WebGL completes straight away, without a configuration update.
                if (Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    InitLegoID();
                }
                else
                {
                    configurationManager.Update();
                    // The handler is attached after Update starts; a synchronous completion would
                    // miss it. InitLegoID acts only on the first completion (this or the signing
                    // keys' download).
                    configurationManager.OnUpdatedDone += InitLegoID;
                }
            }
            else
            {
                // From setup, completion is marked without calling InitLegoID. The account service
                // is therefore not started, and later raises of the configuration events return at
                // once.
                _IsInitialized = true;
            }

            adacHasInitialized = true;
        }


        /// <summary>
        /// Raises the completion callbacks once per start; later calls return at once, so the
        /// account service does not restore the session twice at the same time.
        /// </summary>
        private static void InitLegoID()
        {
            if (_IsInitialized)
            {
                return;
            }

            if (SetupData.UseLegoID)
            {
                // GetLEGOIdService created this service under the same flag.
                legoIdService.InitializeService();
            }

            if (serviceInitializationAction != null)
            {
                serviceInitializationAction();
            }

            if (_OnInitializeDone != null)
            {
                _OnInitializeDone();
                // Cleared after running, so a repeat raise cannot invoke them again.
                _OnInitializeDone = null;
            }

            _IsInitialized = true;
        }
        
        public static void ClearLegoAccountSession()
        {
            // A missing file is skipped, so calling this with no saved session does not throw.
            if (System.IO.File.Exists(Application.persistentDataPath + "/SettingsStorage.json"))
            {
                System.IO.File.Delete(Application.persistentDataPath + "/SettingsStorage.json");
            }
        }

        public static void ClearCachedConfigs()
        {
            if (System.IO.Directory.Exists(ApplicationPaths.GetCachedConfigsPaths()))
            {
                // These names match the ApplicationPaths constants minus the .json extension,
                // which is appended below. For example, the first becomes
                // <cache>/LEGOSDK/Prod/ApplicationConfiguration.json.
                var configsFileNames = new []
                {
                    "LEGOSDK/Prod/ApplicationConfiguration",
                    "LEGOSDK/QA/JWKSConfiguration",
                    "LEGOSDK/URLConfiguration",
                    "LEGOSDK/Prod/OpenIDConfiguration"
                };
                
                foreach (var filename in configsFileNames)
                {
                    if (System.IO.File.Exists(ApplicationPaths.GetCachedConfigsPaths() + "/" + filename + ".json"))
                    {
                        System.IO.File.Delete(ApplicationPaths.GetCachedConfigsPaths() + "/" + filename + ".json");
                    }
                }
            }
        }

        /// <summary>
        /// Logs out first, while the other services are still set. It then deletes saved files,
        /// destroys the AsyncProcessor object and nulls every service; resetting both flags lets a
        /// later Initialize rebuild everything.
        /// </summary>
        public static async Task Cleanup()
        {
            if (legoIdService != null)
            {
                await legoIdService.Logout();
                legoIdService = null;
            }

            ClearLegoAccountSession();
            ClearCachedConfigs();
            
            settingsStorage = null;

            if (asyncProcessor != null)
            {
                UnityEngine.Object.Destroy(asyncProcessor.gameObject);
                asyncProcessor = null;
            }

            httpService = null;
            nativeApiFactory = null;
            nativeAPI = null;
            configurationManager = null;
            screenService = null;
            avatarService = null;
            profileService = null;
            if (session != null)
            {
                // The session is cleared before its reference is dropped.
                session.Clear();
                session = null;
            }

            localizationManager = null;
            authenticationProvider = null;

            legoIdService = null;

            _IsInitialized = false;
            adacHasInitialized = false;
        }
    }
}
