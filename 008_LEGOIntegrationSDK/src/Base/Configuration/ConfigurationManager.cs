/*
 * Keeps the SDK's application, OpenID, URL and JWKS configurations, loading them first from cached
 * files or bundled Resources text assets and then refreshing them over HTTPS. The constructor
 * loads cached or bundled copies synchronously. Initialize then fetches the JWKS key set from the
 * endpoint in the loaded OpenID configuration. Update and DownloadAllConfigs fetch the application
 * configuration and, when SetupData.UseLegoID is set, the OpenID, URL and JWKS configurations in
 * that order, since the OpenID and URL addresses come from the application configuration and the
 * JWKS address from the OpenID one. Downloaded JSON is written to the cache and read back, and the
 * OnInitializedDone and OnUpdatedDone callbacks report completion.
 */
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using LEGO.IntegrationSDK.Base.Setup;
using LEGO.IntegrationSDK.Utils.JSON;

namespace LEGO.IntegrationSDK.Base.Configuration
{
    public class ConfigurationManager
    {
        /* Events */
        private Action _OnUpdatedDone;
        private bool _IsOnUpdatedDone;
        /// <summary>
        /// Assigning to this property appends the handler with += rather than replacing the stored
        /// one. If the done flag is already set, the handler is called at once and is not kept.
        /// </summary>
        public Action OnUpdatedDone
        {
            get
            {
                return _OnUpdatedDone;
            }
            set
            {
                if (_IsOnUpdatedDone)
                {
                    value();
                }
                else
                {
                    _OnUpdatedDone += value;
                }
            }
        }

        private Action _OnInitializedDone;
        private bool _IsOnInitializedDone;
        /// <summary>
        /// This follows the same pattern as OnUpdatedDone. Initialize sets the flag after invoking
        /// the stored handlers, so any handler assigned after that runs immediately.
        /// </summary>
        public Action OnInitializedDone
        {
            get
            {
                return _OnInitializedDone;
            }
            set
            {
                if (_IsOnInitializedDone)
                {
                    value();
                }
                else
                {
                    _OnInitializedDone += value;
                }
            }
        }

        /*-- Configs --*/
        private ApplicationConfiguration _applicationConfiguration;
        /// <summary>
        /// Holds the last application configuration loaded from the cache, the bundle or a
        /// download. A download replaces it only when a non-empty body arrives.
        /// </summary>
        public virtual ApplicationConfiguration applicationConfiguration
        {
            get { return _applicationConfiguration; }
            set { this._applicationConfiguration = value; }
        }

        /// <summary>
        /// LoadConfigs never fills this. Only Initialize or the JWKS step of
        /// DownloadAllConfigsAsync sets it, so it stays null until one of them receives data.
        /// </summary>
        private JWKSConfiguration _jWKSConfiguration;
        public virtual JWKSConfiguration jWKSConfiguration
        {
            get { return _jWKSConfiguration; }
            set { this._jWKSConfiguration = value; }
        }

        /// <summary>
        /// Initialize and the JWKS download step both read JWKSEndpoint from this, so it must
        /// already be set by then. The constructor loads it from the cache or the bundle.
        /// </summary>
        private OpenIDConfiguration _openIDConfiguration;
        public virtual OpenIDConfiguration openIDConfiguration
        {
            get { return _openIDConfiguration; }
            set { this._openIDConfiguration = value; }
        }

        private UrlConfiguration _urlConfiguration;
        public virtual UrlConfiguration urlConfiguration
        {
            get { return _urlConfiguration; }
            set { this._urlConfiguration = value; }
        }


        /*-- Methods --*/
        public float ConfigDownloadTimeout
        {
            get { return _configDownloadTimeout; }
            set { _configDownloadTimeout = value; }
        }

        /// <summary>
        /// Timeout in seconds that Initialize and Update pass to every download. Callers of
        /// DownloadAllConfigs pass their own timeout, which defaults to -1.
        /// </summary>
        private float _configDownloadTimeout = 15f; //15 seconds to download


        /// <summary>
        /// Loads the cached or bundled configurations synchronously, so the properties are set
        /// before any download and before Initialize reads the OpenID JWKS endpoint.
        /// </summary>
        public ConfigurationManager()
        {
            this.LoadConfigs();
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it and gets no exceptions back.
        /// Completion is signalled only through OnInitializedDone, which fires even when the JWKS
        /// download returned no data.
        /// </summary>
        public async void Initialize()
        {
            await this.DownloadJWKSConfigurationAsync(_configDownloadTimeout);

            this.OnInitializedDone?.Invoke();
            // The flag is set only after the stored handlers have run. Any later assignment to
            // OnInitializedDone calls its handler at once.
            _IsOnInitializedDone = true;
        }

        /// <summary>
        /// Runs in the constructor and again after each DownloadAllConfigs, so cache files that
        /// were just written are read back. The JWKS configuration is not reloaded here.
        /// </summary>
        private void LoadConfigs()
        {
            //first we load any cached configs or bundled configs and download happens afterwards.
            this.LoadConfig(out _applicationConfiguration);
            this.LoadConfig(out _openIDConfiguration);

            this.LoadConfig(out _urlConfiguration);
       
        }

        /// <summary>
        /// //Force Checking Server for ApplicationConfig 
        /// </summary>
        public async void Update()
        {
            LEGODebugLogger.LegoDebug(LogCategory.Info, "checking for appconfig updates");
            if (Application.platform != RuntimePlatform.WebGLPlayer) //hack because Web GL UnityWebRequest cannot pass headers and silently fails.
            {
                try
                {
                    // WhenAll over a single task simply awaits it. Exceptions that escape the
                    // download are logged below, and "updates downloaded" is still logged
                    // afterwards.
                    var allTasks = await Task.WhenAll(DownloadAllConfigs(SetupData.GOUrl, _configDownloadTimeout));
                    bool success = allTasks[0];

                }
                catch (Exception ex)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "something went wrong, or we are offline");
                    LEGODebugLogger.LegoDebug(LogCategory.Error, ex.ToString());
                }

                LEGODebugLogger.LegoDebug(LogCategory.Info, "updates downloaded");
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "WebGL .. no config download");
            }
        }

        /// <summary>
        /// Cached file text takes precedence over the bundled asset, and parse failures are logged.
        /// Only ApplicationConfiguration gets a further fallback to the
        /// ApplicationConfigurationDefault resource.
        /// </summary>
        private void LoadConfig<T>(out T config) where T : GenericConfiguration
        {
            string text = null;
            // The out argument is the caller's field, so this clears it first, and a reload that
            // finds no text leaves it null. When the field is later assigned directly, the out
            // parameter sees the change because it aliases that same field.
            config = null;

            //Get the location for the files
            text = this.ReadAllText(config);

            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    // ApplicationConfiguration is built with its own string constructor, while
                    // every other type goes through Json.NET in CreateConfig.
                    if (typeof(T) == typeof(ApplicationConfiguration))
                    {
                        this._applicationConfiguration = new ApplicationConfiguration(text);
                    }
                    else
                    {
                        config = this.CreateConfig<T>(text);
                    }
                }
                catch
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Cached configuration is corrupted");
                }
            }

            
            try
            {
                // This is the last fallback when neither the cache nor the named bundled asset
                // gave a parsable application configuration. A missing resource makes .text throw,
                // which is swallowed here and leaves the field null.
                if (typeof(T) == typeof(ApplicationConfiguration) && this._applicationConfiguration == null)
                {
                    text = (Resources.Load("ApplicationConfigurationDefault") as TextAsset).text;
                    this._applicationConfiguration = new ApplicationConfiguration(text);
                }
            }
            catch
            {
                
            }
            
        }

        /// <summary>
        /// The method will attempt to download new configuration from the specified URL.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="timeoutInSeconds"></param>
        /// <returns>Flag indicating whether the configurations were successfully (or not) downloaded</returns>
        public async Task<bool> DownloadAllConfigs(string url, float timeoutInSeconds = -1)
        {
            // Downloads first and then reloads from disk, so the properties reflect the cache
            // files just written. The reload and the OnUpdatedDone handlers run even when the
            // download reports failure.
            bool success = await DownloadAllConfigsAsync(url, timeoutInSeconds);
            this.LoadConfigs();
            if(this._OnUpdatedDone != null)
            {
                this._OnUpdatedDone();
            }
            return success;
        }

        /// <summary>
        /// Returns false only when the application configuration response has no body and a status
        /// of 300 or above. Every other path that completes returns true, including caught
        /// exceptions and skipped steps. For example, a 304 with no body gives 304 ≥ 300, so the
        /// method returns false and skips the OpenID, URL and JWKS steps.
        /// </summary>
        private async Task<bool> DownloadAllConfigsAsync(string url, float timeoutInSeconds = -1)
        {
            LEGODebugLogger.LegoDebug(LogCategory.Info, url);

            #region DOWNLOAD APPLICATION CONFIGURATION

            try
            {
                ReceivedConfig config;
                // China builds ignore the url argument and pick from SetupData.ChinaAppConfigs by
                // the device locale's index in _chinaLocales, falling back to entry 0. These
                // requests never get the locale path segment.
                if (SetupData.IsChinaBuild)
                {
                    var locale = LEGORoot.localizationManager.GetDeviceCurrentLocale();
                    //There is a url for each supported language
                    int localeIndexInChina = SetupData._chinaLocales.IndexOf(locale);
                    if (localeIndexInChina != -1)
                    {
                        url = SetupData.ChinaAppConfigs[localeIndexInChina];

                    }
                    else
                    {
                        //If current language not supported, it uses English as default
                        url = SetupData.ChinaAppConfigs[0];
                    }
                    config = await DownloadConfig(url, false, timeoutInSeconds);
                }
                else
                {
                    config = await DownloadConfig(url, SetupData.UseLocaleForAppConfigUrl, timeoutInSeconds);
                }

                // Only a non-empty body replaces and caches the application configuration. An
                // empty body with a status below 300 keeps the loaded configuration and lets the
                // method continue.
                if (config._data != null && config._data != "")
                {
                    this._applicationConfiguration = new ApplicationConfiguration(config._data);
                    this.WriteAllText(config._data, this._applicationConfiguration);
                }
                else
                {
                    if (config._responseCode >= 300)
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Error, "Appconfig status code : " + config._responseCode);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }

            #endregion

            if (SetupData.UseLegoID)
            {
                // Without a client id, the OpenID, URL and JWKS downloads are skipped and the call
                // counts as a success.
                if(string.IsNullOrEmpty(this._applicationConfiguration.Clientid))
                {
                    return true;
                }

                // One try block covers all three downloads, so an exception in any of them skips
                // the ones after it. The exception is logged and the method still returns true.
                try
                {
                    #region DOWNLOAD OPENID CONFIGURATION

                    // The OpenID address comes from the application configuration that was just
                    // downloaded or loaded earlier.
                    url = this._applicationConfiguration.OpenIdConfigDownloadUrl;
                    var config = await DownloadConfig(url, false, timeoutInSeconds);
                    if (config._data != null)
                    {
                        this._openIDConfiguration = CreateConfig<OpenIDConfiguration>(config._data);
                    }

                    // The cache is written only when data was received.
                    if (config._data != null) this.WriteAllText(config._data, _openIDConfiguration);

                    #endregion

                    #region DOWNLOAD URL CONFIGURATION

                    var localization = LEGORoot.localizationManager;
                    var locale = localization.CurrentLocale;
                    var siteCoreLocale = localization.CurrentLocale.SiteCoreLocale;
                    // For example, culture en-us and client id abc append
                    // ?Culture=en-us&ClientId=abc to UrlConfigurationDownloadAbsoluteUrl.
                    // DownloadConfig then adds format=json to that query as well.
                    url = this._applicationConfiguration.UrlConfigurationDownloadAbsoluteUrl + "?Culture=" + siteCoreLocale + "&ClientId=" + this._applicationConfiguration.Clientid;
                    config = await DownloadConfig(url, false, timeoutInSeconds);
                    if (config._data != null)
                    {
                        this._urlConfiguration = CreateConfig<UrlConfiguration>(config._data);
                    }

                    if (config._data != null) this.WriteAllText(config._data, _urlConfiguration);

                    #endregion

                    #region DOWNLOAD JWKS CONFIGURATION

                    // Uses the OpenID configuration from this run if it arrived, otherwise the one
                    // loaded earlier, so the OpenID step has to come before this one.
                    url = this._openIDConfiguration.JWKSEndpoint.ToString();
                    config = await DownloadConfig(url, false, timeoutInSeconds);
                    if (config._data != null)
                    {
                        this._jWKSConfiguration = CreateConfig<JWKSConfiguration>(config._data);
                    }
                    
                    this.WriteAllText(config._data, _jWKSConfiguration);

                    #endregion
                }
                catch (Exception ex)
                {
                    Debug.Log(ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Initialize calls this. It reads the endpoint from the OpenID configuration the
        /// constructor loaded, so that configuration must be present. When no data arrives, the
        /// previous JWKS value is kept and only an error is logged; nothing is written to the cache
        /// here.
        /// </summary>
        private async Task DownloadJWKSConfigurationAsync(float timeoutInSeconds = -1)
        {
            string url = this._openIDConfiguration.JWKSEndpoint.ToString();
            var config = await DownloadConfig(url, false, timeoutInSeconds);
            if (config._data != null)
            {
                this._jWKSConfiguration = CreateConfig<JWKSConfiguration>(config._data);
                
            }
            else
            {
                Debug.LogError("JWKS configuration failed to be downloaded not be downloaded from: " + url + ".  LEGOID could not be initialized.");
            }
           
        }

        /// <summary>
        /// Result of one download. _data stays null when the status is 400 or higher or reading the
        /// body failed, and _responseCode always holds the raw HTTP status.
        /// </summary>
        private struct ReceivedConfig
        {
            public string _data;
            public int _responseCode;
        };

        /// <summary>
        /// Builds the final address in a fixed order: validate it as an HTTPS network URL,
        /// optionally insert the locale segment, append the platform to /go/ addresses, then add
        /// format=json outside China builds. An invalid URL throws from ValidateConfigurationURL
        /// before any request is made. HTTP error statuses come back in _responseCode and are not
        /// thrown here.
        /// </summary>
        private async Task<ReceivedConfig> DownloadConfig(string uriString, bool applyLocale, float timeoutInSeconds = -1)
        {
            var uri = ValidateConfigurationURL(uriString);
            string uriBase = uri.OriginalString;

            if (applyLocale)
            {
                uriBase = this.ApplyLocaleToConfigurationUri(uri, LEGORoot.localizationManager.CurrentLocale);
            }

            uri = this.ApplyPlatformToConfigurationString(uriBase);

            LEGODebugLogger.LegoDebug(LogCategory.Info, "Downloading from: " + uri);

            var headers = new System.Collections.Generic.Dictionary<string, string>();
            headers.Add(HTTPHeaderRequestField.Accept.Identifier(), HTTPHeaderAcceptedContent.JSON.Identifier());
            headers.Add(HTTPHeaderRequestField.ContentType.Identifier(), HTTPHeaderAcceptedContent.JSON.Identifier());

            //We need to add format to the url
            if (!SetupData.IsChinaBuild)
            {
                uri = uri.AddOrUpdateValueForQueryParameter("format", "json");
            }
            
            var request = new HTTPRequestConfig("GET", uri, null, null, null, headers, null, true);

            var response = await LEGORoot.httpService.Get(request.Uri, request.Params, request.Headers, request.Authenticate, request.RequiredAuthorizationLevel, timeoutInSeconds);

            ReceivedConfig receivedConfig = new ReceivedConfig {
                _data = null,
                _responseCode = response.StatusCode
            };

            // Statuses below 400, including 304, keep whatever body came back. If Data is null,
            // ToString throws, the catch logs it and _data stays null.
            if (response.StatusCode < 400)
            {
                if (response.StatusCode == 304)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "No new configuration was found on the remote. Using the existing configuration.");
                }

                if (string.IsNullOrEmpty(response.Data))
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Warning, "The configuration response did not contain a body and no error was reported from the backend. The HTTP status code was '" + response.StatusCode + "'.");
                }

                try
                {
                    receivedConfig._data = response.Data.ToString();
                    return receivedConfig;
                }
                catch (Exception e)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Failed to parse downloaded configuration with error: " + e.Message + ". Downloaded configuration: " + response.Data);
                }
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Warning, "Failed to download a configuration with status code: '" + response.StatusCode + "'" + (response.Exception == null ? "" : ". Error message: '" + response.Exception.Message + "'."));
               
            }

            return receivedConfig;
        }

        /// <summary>
        /// Throws UriFormatException for text that does not parse, is not a valid network URL or is
        /// not secure, and keeps the parser's message in the rewrapped error. Null input throws
        /// ArgumentNullException naming configurationURL.
        /// </summary>
        private Uri ValidateConfigurationURL(string configurationURL)
        {
            Uri uri;

            try
            {
                uri = new Uri(configurationURL);
            }
            catch (UriFormatException e)
            {
                throw new UriFormatException("The configuration URL '" + configurationURL + "' is invalid, please ensure that you have entered the correct URL. Reported error: '" + e.Message + "'.");
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentNullException("configurationURL");
            }

            if (!uri.IsValidNetworkURL())
            {
                throw new UriFormatException("The configuration URL '" + configurationURL + "' is invalid, please ensure that you have entered the correct URL.");
            }

            if (!uri.IsSecure())
            {
                throw new UriFormatException("The configuration URL can only be used with the HTTPS protocol.");
            }

            return uri;
        }

        private string ApplyLocaleToConfigurationUri(Uri configurationUri, Locale locale)
        {
            // Replace changes every occurrence of the matched host text plus slash, putting the
            // SiteCore locale in as the next path segment. For example, with locale en-us a
            // following go/x becomes en-us/go/x.
            return configurationUri.AbsoluteUri.Replace("lego.com/", "lego.com/" + locale.SiteCoreLocale + "/");
        }

        /// <summary>
        /// Only addresses containing /go/ are changed: a trailing slash is ensured and a platform
        /// name appended, so .../go/abc on Android becomes .../go/abc/android. The editors fall
        /// back to android on Windows and ios on macOS, and any other platform gets only the slash.
        /// </summary>
        private Uri ApplyPlatformToConfigurationString(string configurationString)
        {
            string locationString = configurationString;

            if (locationString.Contains("/go/"))
            {
                if (configurationString.LastIndexOf('/') != configurationString.Length - 1)
                {
                    locationString = locationString + "/";
                }
                
                if (Application.platform == RuntimePlatform.WindowsEditor)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Warning, "We're in Windows Editor, but we can't know the editor build target, so we're appending 'android' platform to the application configuration GO URL");
                    locationString = locationString + "android";
                }
                else if (Application.platform == RuntimePlatform.OSXEditor)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Warning, "We're in OSX Editor, but we can't know the editor build target, so we're appending 'ios' platform to the application configuration GO URL");
                    locationString = locationString + "ios";
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    locationString = locationString + "android";
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    locationString = locationString + "ios";
                }
                else if (Application.platform == RuntimePlatform.tvOS)
                {
                    locationString = locationString + "tvos";
                }
            }
            return new Uri(locationString);
        }

        /// <summary>
        /// Creates the cache directory first, because File.WriteAllText does not create folders,
        /// and then overwrites any existing file. The folder comes from
        /// ApplicationPaths.GetCachedConfigsPaths and the file name from GetConfigurationName.
        /// </summary>
        private void WriteAllText<T>(string text, T config) where T : GenericConfiguration
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(ApplicationPaths.GetCachedConfigsPaths(), ApplicationPaths.GetConfigurationName<T>(config))));
            File.WriteAllText(
                Path.Combine(
                    ApplicationPaths.GetCachedConfigsPaths(), 
                    ApplicationPaths.GetConfigurationName<T>(config)
                ), 
                text
            );
        }

        /// <summary>
        /// Prefers the cached file. Otherwise it loads a Resources TextAsset named by the
        /// configuration name up to its first dot, because Resources paths leave out the extension.
        /// Returns null when neither exists. The name must contain a dot, or Remove(-1) throws.
        /// </summary>
        private string ReadAllText<T>(T config) where T : GenericConfiguration
        {
            string text = String.Empty;
            if (File.Exists(
                    Path.Combine(
                        ApplicationPaths.GetCachedConfigsPaths(),
                        ApplicationPaths.GetConfigurationName<T>(config)
                        )
                    )
                )
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Using cached configs");
                text = File.ReadAllText(
                        Path.Combine(
                            ApplicationPaths.GetCachedConfigsPaths(),
                            ApplicationPaths.GetConfigurationName<T>(config)
                        ),
                        Encoding.Default
                    );
                return text;
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Using baked configs");
                var name = ApplicationPaths.GetConfigurationName<T>(config);
                TextAsset txtAsset = Resources.Load<TextAsset>(name.Remove(name.IndexOf('.')));
                text = ((txtAsset != null) ? txtAsset.text : null);
            }
            return text;
        }

        /// <summary>
        /// Json.NET deserializes the JSON using PrivateSettersContractResolver, and the model types
        /// declare private setters. Malformed JSON throws back to the callers, whose try blocks
        /// catch and log it.
        /// </summary>
        private T CreateConfig<T>(string json)
        {
            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.ContractResolver = new PrivateSettersContractResolver();
            return JsonConvert.DeserializeObject<T>(json, jsonSettings);
        }
    }
}
