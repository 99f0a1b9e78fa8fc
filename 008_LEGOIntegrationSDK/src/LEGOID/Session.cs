/*
 * Holds the token set of the signed-in user: it restores the set from settings storage at start,
 * refreshes it against the OpenID token endpoint and reads the consents claim from the access
 * token. InitializeSession or InitializeForTests must run first, because they supply the HTTP
 * service, configuration and storage that Initialize and Refresh use. Tokens are written to
 * storage only once SaveAuthData has run or a stored session was loaded, and Clear deletes them
 * and stops later writes. On WebGL, tokens are neither read from storage nor exposed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LEGO.IntegrationSDK.Base;
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.LEGOID.Models;
using LEGO.IntegrationSDK.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LEGO.IntegrationSDK.LEGOID
{
    public class Session : ISession
    {
        IHttpService _httpService;
        global::LEGO.IntegrationSDK.Base.Configuration.ConfigurationManager _configurationManager;
        AuthenticationModel _authenticationModel;
        LegoIdSettings _legoidSettings = new LegoIdSettings();
        SessionSettings _sessionSettings = new SessionSettings();
        ISettingsStorage _settingsStorage;
        /// <summary>
        /// True after a stored session loads or SetAuthData runs, and false after Clear or a WebGL
        /// refresh without a token.
        /// </summary>
        bool _hasActiveSession;
        /// <summary>
        /// Created lazily and refilled in place by ParseConsents, so a list taken from Consents
        /// also shows later updates.
        /// </summary>
        List<string> _consents;

        public void InitializeSession()
        {
            _httpService = LEGORoot.httpService;
            _configurationManager = LEGORoot.configurationManager;
            _settingsStorage = LEGORoot.settingsStorage;
            Initialize();
        }

        public Session InitializeForTests(IHttpService service, global::LEGO.IntegrationSDK.Base.Configuration.ConfigurationManager cfg, ISettingsStorage settingsStorage)
        {
            _httpService = service;
            _configurationManager = cfg;
            _settingsStorage = settingsStorage;
            Initialize();
            return this;
        }

        /// <summary>
        /// Null on WebGL whatever the model holds, and null whenever no model is loaded.
        /// </summary>
        public string AccessToken
        {
            get
            {
                if (Application.platform == RuntimePlatform.WebGLPlayer)
                    return null;

                if (_authenticationModel == null || _authenticationModel.AccessToken == null)
                    return null;

                return _authenticationModel.AccessToken;
            }
        }

        public string RefreshToken
        {
            get
            {
                if (Application.platform == RuntimePlatform.WebGLPlayer)
                    return null;

                if (_authenticationModel == null || _authenticationModel.RefreshToken == null)
                    return null;

                return _authenticationModel.RefreshToken;
            }
        }

        /// <summary>
        /// Decides whether SetAuthData writes new tokens to storage. It becomes true when a stored
        /// session loads or SaveAuthData runs, and false after Clear.
        /// </summary>
        public bool IsTokenSaved { get; private set; }

        public List<string> Consents
        {
            get
            {
                if (_consents == null)
                    _consents = new List<string>();

                return _consents;
            }
        }

        /// <summary>
        /// On platforms other than WebGL, restores the stored JSON model and its consents and marks
        /// the session active without contacting the server. Token expiry is not checked here.
        /// </summary>
        public void Initialize()
        {
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                string responseString = _settingsStorage.GetString(_sessionSettings._authDataStorageKey, "");
                if (!string.IsNullOrEmpty(responseString))
                {
                    _authenticationModel = JsonConvert.DeserializeObject<AuthenticationModel>(responseString);

                    ParseConsents(_authenticationModel);


                    _hasActiveSession = true;
                    IsTokenSaved = true;
                    return;
                }
                _hasActiveSession = false;
            }
        }

        /// <summary>
        /// Posts a refresh_token grant as form data to the token endpoint. A 200 or 201 body
        /// replaces the model through SetAuthData, while any other status clears the session from
        /// memory and storage before the response is returned.
        /// </summary>
        public async Task<HttpResponse> Refresh()
        {
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                Dictionary<string, string> headerDictionary = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
                // The refresh token is sent unescaped in the form body; after a Clear it is empty
                // and the token endpoint refuses the request.
                string postData = "client_id=" + _configurationManager.applicationConfiguration.Clientid + "&grant_type=refresh_token" + "&refresh_token=" + _authenticationModel?.RefreshToken + "&scope=" + _legoidSettings._scope;
                var response = await _httpService.Post(_configurationManager.openIDConfiguration.TokenEndpoint, postData, null, null, headerDictionary);

                if (response.StatusCode == 200 || response.StatusCode == 201)
                {
                    SetAuthData(JsonConvert.DeserializeObject<AuthenticationModel>(response.Data));
                    LEGODebugLogger.LegoDebug(Utils.LogCategory.Info, "Auth data was set");
                    return response;
                }
                else
                {
                    LEGODebugLogger.LegoDebug(Utils.LogCategory.Info, "Clearing session...");
                    Clear();
                    return response;
                }
            }
            else
            {
                // On WebGL, AccessToken returns null, so this branch reports 403 and marks the
                // session inactive.
                var response = new HttpResponse();
                if (!string.IsNullOrEmpty(AccessToken))
                {
                    response.StatusCode = 200;
                }
                else
                {
                    response.StatusCode = 403;
                    _hasActiveSession = false;
                }

                return response;
            }
        }

        public bool HasActiveSession()
        {
            return _hasActiveSession;
        }

        public void Clear()
        {
            _authenticationModel = null;
            _settingsStorage.DeleteString(_sessionSettings._authDataStorageKey);
            _hasActiveSession = false;
            IsTokenSaved = false;
        }

        /// <summary>
        /// Consents are parsed before the model is stored, so a token that cannot be parsed throws
        /// before the model changes.
        /// </summary>
        public void SetAuthData(AuthenticationModel authenticationModel)
        {
            ParseConsents(authenticationModel);

            _authenticationModel = authenticationModel;
            _hasActiveSession = true;

            if (IsTokenSaved)
            {
                SaveAuthData();
            }
        }


        /// <summary>
        /// Writes the whole model as JSON under the auth-data key and turns on saving for later
        /// SetAuthData calls.
        /// </summary>
        public void SaveAuthData()
        {
            _settingsStorage.SetString(_sessionSettings._authDataStorageKey, JsonConvert.SerializeObject(_authenticationModel));
            IsTokenSaved = true;
        }

        /// <summary>
        /// Takes the second dot-separated segment of the access token, which is the payload of a
        /// JWT, passes it through ConvertFromBase64Url and reads the "consents" array. If that
        /// claim is absent, the current consents stay as they were. Otherwise the list is cleared
        /// and refilled with each item's string form.
        /// </summary>
        private void ParseConsents(AuthenticationModel authenticationModel)
        {
            
            JToken consentsToken = JObject.Parse(LEGOIDService.ConvertFromBase64Url(authenticationModel.AccessToken.Split('.')[1]))["consents"];

            if (consentsToken != null)
            {
                if (_consents != null)
                {
                    _consents.Clear();
                }
                else
                {
                    _consents = new List<string>();
                }
                foreach (var item in consentsToken.Children())
                {
                    _consents.Add(item.ToString());
                }

            }

        }
    }
}
