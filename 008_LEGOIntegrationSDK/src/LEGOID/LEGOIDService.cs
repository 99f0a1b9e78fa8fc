/*
 * Implements the shared part of an OpenID Connect login client for Unity: subclasses carry out
 * each flow (register, login, upgrade, profile pages) in their own runtime, while this base class
 * builds the authorization query with a PKCE code challenge and nonce, exchanges the returned code
 * at the token endpoint, verifies the RS256-signed ID token against the configured JWKS keys, and
 * then downloads the user profile and marks the user authenticated. State passes through instance
 * fields. GenerateAuthorizationQuery stores the code verifier, nonce and redirect URI; a subclass
 * or CreateGuestAccount fills AuthDictionary from the callback; Authenticate then uses all of
 * them, so these calls must run in that order on one instance. Initialize restores an existing
 * session at startup and raises OnInitialized, and IsAuthenticated clears the session, profile and
 * provider whenever it turns false. Small settings classes at the end supply the scope, the
 * session storage key and the editor ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

using Debug = UnityEngine.Debug;
using UnityEngine.Networking;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.Base.Configuration;
using LEGO.IntegrationSDK.Utils;

using LEGO.IntegrationSDK.LEGOID.Models;
using LEGO.IntegrationSDK.LEGOID.Profile;
using LEGO.IntegrationSDK.Base.Setup;
using LEGO.IntegrationSDK.Base;

namespace LEGO.IntegrationSDK.LEGOID
{
    /// <summary>
    /// Base class for LEGOIDService, implementing common OpenId service tasks
    /// Note that this class needs to be inherrited for different kind of runtime environments
    /// </summary>
    public abstract class LEGOIDService : ILEGOIDService
    {
        protected IAuthenticationProvider _authenticationProvider;
        protected ConfigurationManager _configurationManager;
        /// <summary>
        /// Public and assignable. InitializeService creates it fresh, while InitializeForTests
        /// takes it from the caller. GenerateAuthorizationQuery reads its scope.
        /// </summary>
        public LegoIdSettings _legoidSettings;
        protected IProfileService _profileService;
        protected ISession _session;
        protected IHttpService _httpService;
        protected AsyncProcessor _asyncProcessor;
        /// <summary>
        /// PKCE verifier written by GenerateAuthorizationQuery and sent by Authenticate in the
        /// token request. Each new query overwrites it, so only the flow whose query was generated
        /// last can complete its code exchange.
        /// </summary>
        private string _codeVerifier;
        private bool _isAuthenticated;
        /// <summary>
        /// Nonce written by GenerateAuthorizationQuery and compared with the ID token's nonce claim
        /// in Authenticate. Authenticate rejects the token while it is null or empty.
        /// </summary>
        private string _nonce;
        private System.Random _nonceGenerator;
        private long _nonceSeed;
        /// <summary>
        /// The redirect URI of the last generated authorization query. The token request must
        /// repeat the same value, so Authenticate reads it from here.
        /// </summary>
        private string _selectedRedirectUri;

        private readonly string _getNicknameUrl = "https://identity.lego.com/api/v3/Accounts/Current/Nickname";

        protected LEGOIDService()
        {
        }

        /// <summary>
        /// Initializes the service by checking for authentication, fetching profile and then signaling done
        /// </summary>
        public virtual void InitializeService()
        {
            // All dependencies come from the LEGORoot globals, and the settings are constructed
            // only after LEGORoot.configurationManager has been read. LegoIdSettings reads its
            // scope override from that same global.
            _httpService = LEGORoot.httpService;
            _session = LEGORoot.session;
            _profileService = LEGORoot.profileService;
            _configurationManager = LEGORoot.configurationManager;
            _asyncProcessor = LEGORoot.asyncProcessor;
            _legoidSettings = new LegoIdSettings();
            _authenticationProvider = LEGORoot.authenticationProvider;
            // Initialize is started without being awaited, so this method returns before the
            // session has been restored. Callers should wait on OnInitialized or isInitialized.
            _ = Task.WhenAll(Initialize());
        }

        /// <summary>
        /// Same wiring as InitializeService, but with every dependency injected. It also starts
        /// Initialize without awaiting it, and returns this so the call can be chained onto
        /// construction.
        /// </summary>
        public LEGOIDService InitializeForTests(IHttpService http, ISession session, IProfileService profileService, ConfigurationManager cfg, AsyncProcessor asyncProcessor, LegoIdSettings legoIdSettings, IAuthenticationProvider authentication)
        {
            _httpService = http;
            _session = session;
            _profileService = profileService;
            _configurationManager = cfg;
            _asyncProcessor = asyncProcessor;
            _legoidSettings = legoIdSettings;
            _authenticationProvider = authentication;
            _ = Task.WhenAll(Initialize());
            return this;
        }

        /// <summary>
        /// Initiate authenticated flow
        /// Registration route
        /// </summary>
        public abstract Task<HttpResponse> Register(bool adult, bool useTimeout = true, int timeoutInSeconds = 300, bool hideExternalLogin = false);

        /// <summary>
        /// Initiate guest registration flow
        /// Registration route
        /// </summary>
        public abstract Task<HttpResponse> RegisterPlayAccount(bool useTimeout = true, int timeoutInSeconds = 300);

        public abstract Task<HttpResponse> InitiateVPC();

        public abstract Task<HttpResponse> InitiateVPCAsyncFlow();

        /// <summary>
        /// Initiate authenticated flow
        /// Login route
        /// </summary>
        public abstract Task<HttpResponse> Login(bool adult, bool useTimeout = true, int timeoutInSeconds = 100, bool hideExternalLogin = false);

        /// <summary>
        /// Performs generic browser base action. see implementing classes for details of how its performed
        /// </summary>
        protected abstract Task<HttpResponse> PerformBrowserAction(string url, string returnurl, bool useTimeout = true, int timeoutInSeconds = 100);

        /// <summary>
        /// Initiate authenticated flow
        /// Upgrade flow
        /// </summary>
        public abstract Task<HttpResponse> Upgrade(bool adult, bool useTimeout = true, int timeoutInSeconds = 300);

        /// <summary>
        /// initiates flow for editing the profile. 
        /// We still need to update the authentication data after we get a result back, since it can contain new ID and refresh tokens
        /// </summary>
        public abstract Task<HttpResponse> EditProfile(bool useTimeout = true, int timeoutInSeconds = 300);
        
        /// <summary>
        /// initiates flow for opening the profile security settings. 
        /// We still need to update the authentication data after we get a result back, since it can contain new ID and refresh tokens
        /// </summary>
        public abstract Task<HttpResponse> OpenProfileSecurity(bool useTimeout = true, int timeoutInSeconds = 300);

        /// <summary>
        /// initiates flow for deleting the account
        /// </summary>
        public abstract Task<HttpResponse> OpenAccountDeletion(bool useTimeout = true, int timeoutInSeconds = 300);

        /// <summary>
        /// Gets the redirect URI
        /// </summary>
        protected abstract string GetRedirectUri();

        /// <summary>
        /// Account deletion event
        /// </summary>
        public event Action OnAccountDeleted;

        ///
        /// Properties
        ///

        /// <summary>
        /// Holds the authentication data returned from the authentication server
        /// </summary>
        protected Dictionary<string, string> AuthDictionary { get; set; }

        /// <summary>
        /// Holds the set of string data for authentication
        /// </summary>
        protected string AuthRequestData { get; set; }

        /// <summary>
        /// Both branches of Initialize set this to true. The OnInitialized add accessor reads it to
        /// decide whether to store a handler or call it immediately.
        /// </summary>
        public bool isInitialized { get; set; }

        /// <summary>
        /// initialize the service with all required dependencies, restoring the authentication state from an active session
        /// </summary>
        public async Task Initialize()
        {
            // Without an active session nothing is restored, and the service only reports that it
            // is initialized.
            if (_session.HasActiveSession())
            {
                IUserProfile profile = null;
                try
                {
                    profile = await _profileService.Download();
                }
                catch (Exception)
                {
                    Debug.Log("profile service failed");
                    // A failed download clears the session and leaves profile null, so the logout
                    // branch below runs.
                    _session.Clear();
                }

                if (profile != null)
                {
                    _authenticationProvider.UpdateAuthentication(profile);
                    // The profile is applied to the provider in every case. IsAuthenticated
                    // becomes true only at authorization level 20, or at any level when SetupData
                    // allows guest accounts.
                    if (_authenticationProvider.AuthorizationLevel == 20 || SetupData.AllowGuestAccount)
                    {
                        IsAuthenticated = true;
                    }
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "Could not fetch user profile - logging out ");
                    // IsAuthenticated is still false here, so Logout takes its explicit clearing
                    // path.
                    await Logout();
                }

                isInitialized = true;
                // Handlers added before initialization finishes are stored in onInitialized. The
                // null check covers the case where nobody subscribed.
                if (onInitialized != null)
                    onInitialized();
            }
            else
            {
                isInitialized = true;
                if (onInitialized != null)
                    onInitialized();
            }
        }

        /// <summary>
        /// The authentication state of the lego id service
        /// </summary>
        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
            protected set
            {
                // Nothing happens unless the value actually changes, so setting false twice clears
                // state and raises OnAuthenticationChanged only once.
                if (value != _isAuthenticated)
                {
                    _isAuthenticated = value;
                    if (!_isAuthenticated)
                    {
                        // Each change to false wipes the session, the cached profile and the
                        // provider's authentication, and only then notifies listeners.
                        _session.Clear();
                        _profileService.Clear();
                        _authenticationProvider.UpdateAuthentication(null);
                    }
                    if (OnAuthenticationChanged != null)
                        OnAuthenticationChanged();
                }
            }
        }

        public void LoginFromDeviceFlow(AuthenticationModel data)
        {
            // Forcing false first makes sure the next assignment is a real change. Any earlier
            // session is cleared before the new data is stored, and true then raises
            // OnAuthenticationChanged again. Swapping these two steps would clear the data just
            // set.
            IsAuthenticated = false;
            _session.SetAuthData(data);
            IsAuthenticated = true;
        }
        /// <summary>
        /// Delegate for authentication events
        /// </summary>
        public event Action OnAuthenticationChanged;

        public event Action OnInitialized
        {
            add
            {
                // A handler added after initialization is invoked at once and never stored, so
                // late subscribers still get exactly one call.
                if (!isInitialized)
                {
                    onInitialized += value;
                }
                else
                {
                    value();
                }
            }

            remove
            {
                onInitialized -= value;
            }
        }

        private event Action onInitialized;

        /// <summary>
        /// Logout and clear the session data
        /// </summary>
        public virtual Task Logout()
        {
            // The IsAuthenticated setter ignores an assignment that does not change the value.
            // When already logged out, this block clears the session, profile and provider
            // directly so that leftover data is still removed.
            if (!_isAuthenticated)
            {
                _session.Clear();
                _profileService.Clear();
                _authenticationProvider.UpdateAuthentication(null);
            }
            IsAuthenticated = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Determines if the account has been deleted or not
        /// </summary>
        public async Task<bool> IsAccountDeleted()
        {
            // The user info endpoint is queried with the current session, passed as true in the
            // last argument.
            var userInfoTest = await _httpService.Get(_configurationManager.openIDConfiguration.UserInfoEndpoint, null, null, true);
            LEGODebugLogger.LegoDebug(LogCategory.Info, "Account deletion check status code : " + userInfoTest.StatusCode);
            // Any status of 400 or above, including server errors, is reported as a deleted
            // account.
            if (userInfoTest.StatusCode >= 400)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Generates a uri for upgrade flow
        /// </summary>
        protected string GenerateUpgradeQuery(string redirectUri, string token, bool adult)
        {
            if (adult)
            {
                // Returns a fragment that starts with '&', for appending to an existing query. The
                // token follows '#' as the URL fragment. The two branches differ only in the
                // adultexperience value.
                return "&adultexperience=true&HideCloseButton=true&acr_values=" + UnityWebRequest.EscapeURL("flow:upgrade") +
                       "&appContext=true&returnUrl=" + UnityWebRequest.EscapeURL(redirectUri) + "#" + token;
            }

            return "&adultexperience=false&HideCloseButton=true&acr_values=" + UnityWebRequest.EscapeURL("flow:upgrade") +
                   "&appContext=true&returnUrl=" + UnityWebRequest.EscapeURL(redirectUri) + "#" + token;
        }

        /// <summary>
        /// Generates a uri for OpenID authentication
        /// </summary>
        protected string GenerateAuthorizationQuery(string redirectUri, string responseMode, bool doRegister, string accounttype, bool hideExternalLogin = false)
        {
            // Remembered so that Authenticate can send the identical redirect_uri in the token
            // request.
            _selectedRedirectUri = redirectUri;

            Dictionary<string, string> authorizationQuery = new Dictionary<string, string>();

            byte[] buf = new byte[32];  // bits/8
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(buf);
            }
            string strCodeChallenge = "";
            // Thirty-two random bytes encode to 44 Base64 characters, one of them '=' padding.
            // After trimming and the URL-safe character swaps, the verifier is 43 characters long.
            _codeVerifier = Convert.ToBase64String(buf).TrimEnd('=').Replace('+', '-').Replace('/', '_');

            if (_configurationManager.openIDConfiguration.CodeChallengeMethodsSupported.Contains("S256"))
            {
                // S256 challenge: SHA-256 of the verifier's ASCII bytes, Base64url-encoded without
                // padding, which gives 43 characters from the 32-byte hash. S256 is preferred
                // whenever the discovery document lists it.
                strCodeChallenge = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(_codeVerifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                authorizationQuery.Add("code_challenge_method", "S256");
            }
            else if (_configurationManager.openIDConfiguration.CodeChallengeMethodsSupported.Contains("plain"))
            {
                strCodeChallenge = _codeVerifier;
                authorizationQuery.Add("code_challenge_method", "plain");
            }

            // If the configuration lists neither S256 nor plain, no method is added and
            // code_challenge is sent as an empty string.
            authorizationQuery.Add("code_challenge", strCodeChallenge);

            buf = new byte[32];  // bits/8
            using (RandomNumberGenerator nonceGenerator = RandomNumberGenerator.Create())
            {
                nonceGenerator.GetBytes(buf);
            }
            // The nonce is drawn from a second set of 32 random bytes and encoded the same way as
            // the verifier.
            _nonce = Convert.ToBase64String(buf).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            LEGODebugLogger.LegoDebug(LogCategory.Info, "Generated nounce: " + _nonce);

            authorizationQuery.Add("scope", _legoidSettings._scope);

            authorizationQuery.Add("response_type", "code");
            authorizationQuery.Add("client_id", _configurationManager.applicationConfiguration.Clientid);
            authorizationQuery.Add("redirect_uri", redirectUri);
            authorizationQuery.Add("response_mode", responseMode);
            authorizationQuery.Add("nonce", _nonce);

            // Every account type except "auto" forces the account chooser. The same condition
            // later adds HideCloseButton.
            if (accounttype != "auto")
            {
                authorizationQuery.Add("prompt", "select_account");
            }
            authorizationQuery.Add("appContext", "true");
            authorizationQuery.Add("ui_locales", LEGORoot.localizationManager.CurrentLocale.SiteCoreLocale);

            // Only "child", "adult" and "play" set experience flags. Any other account type adds
            // none.
            if (accounttype == "child")
            {
                authorizationQuery.Add("adultexperience", "false");
                authorizationQuery.Add("childsignupexperience", "FULL");
            }
            else if (accounttype == "adult")
            {
                authorizationQuery.Add("adultexperience", "true");
            }
            else if (accounttype == "play")
            {
                authorizationQuery.Add("childsignupexperience", "ANONYMOUSSIMPLE");
            }

            // Registration picks the acr_values flow from the account type, and "play" shares the
            // child registration flow. Without doRegister, no acr_values is sent.
            if (doRegister)
            {
                if (accounttype == "adult")
                {
                    authorizationQuery.Add("acr_values", "flow:register");
                }
                else if (accounttype == "child")
                {
                    authorizationQuery.Add("acr_values", "flow:registerchild");
                }
                else if (accounttype == "play")
                {
                    authorizationQuery.Add("acr_values", "flow:registerchild");
                }
                else if (accounttype == "auto")
                {
                    authorizationQuery.Add("acr_values", "flow:autoregister");
                }
            }
            if (accounttype != "auto")
            {
                authorizationQuery.Add("HideCloseButton", "true");
            }
            if (hideExternalLogin)
            {
                authorizationQuery.Add("hideExternalLogin", "true");
            }
            // Keys are appended as they are, and only values are URL-escaped. For two pairs a=1
            // and b=2, the fold yields "?&a=1&b=2", and the result selector removes the '&' at
            // index 1, giving "?a=1&b=2".
            return authorizationQuery.Aggregate("?", (curr, next) => curr + "&" + next.Key + "=" + UnityWebRequest.EscapeURL(next.Value), x => x.Remove(1, 1));
        }

        /// <summary>
        /// Build a proper url from base url + query params
        /// </summary>
        protected string BuildUrl(Uri uri, string querryParams)
        {
            string url;
            // When the base URI already has a query, every '?' in the parameters becomes '&'. A
            // base ending in "?x=1" plus "?a=1" therefore becomes "?x=1&a=1".
            if (uri.AbsoluteUri.Contains('?'))
            {
                querryParams = querryParams.Replace('?', '&');
            }
            url = uri + querryParams;
            return url;
        }

        /// <summary>
        /// Perform authentication of the current session
        /// the previously called login route should have populated the AuthRequestData -and the AuthDictionary when using Samlart
        /// </summary>
        protected async Task<bool> Authenticate()
        {
            // The token endpoint is sent a form-encoded body, so the header must match it.
            Dictionary<string, string> httpHeader = new Dictionary<string, string>()
            {
                { "Content-Type", "application/x-www-form-urlencoded" }
            };

            // AuthDictionary must hold the callback parameters; a missing code, or an error
            // reported by the server, ends the attempt with false before any request is made.
            if (AuthDictionary == null)
            {
                LEGODebugLogger.LegoDebug(LogCategory.Warning, "Authetication failed : AuthDictionary is null");
                return false;
            }

            if (!AuthDictionary.ContainsKey("code"))
            {
                if (AuthDictionary.ContainsKey("error"))
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Authentication exception : " + AuthDictionary["error"]);
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Warning, "AuthDictionary is missing required data");
                }
                return false;
            }

            // Standard authorization_code grant. The code and the verifier are inserted unescaped;
            // the verifier's Base64url characters need no escaping.
            string legoIdResponse = "grant_type=authorization_code" +
                                    "&code=" + AuthDictionary["code"] +
                                    "&client_id=" + _configurationManager.applicationConfiguration.Clientid +
                                    "&redirect_uri=" + UnityWebRequest.EscapeURL(_selectedRedirectUri) +
                                    "&code_verifier=" + _codeVerifier;

            LEGODebugLogger.LegoDebug(LogCategory.Info, "Sending token request");

            HttpResponse authenticationResponse = await _httpService.Post(_configurationManager.openIDConfiguration.TokenEndpoint, legoIdResponse, null, null, httpHeader);

            if (authenticationResponse.StatusCode == 200)
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Token response received");
                AuthenticationModel responseData = JsonConvert.DeserializeObject<AuthenticationModel>(authenticationResponse.Data);

                // A compact JWT has exactly three dot-separated parts: header, payload and
                // signature.
                string[] jwtParts = responseData.IDToken.Split('.');
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Chunk length: " + jwtParts.Length);

                if (jwtParts.Length != 3)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Invalid ID token. Must contain 3 parts");
                    throw new Exception("Invalid ID token. Must contain 3 parts");
                }
                LEGODebugLogger.LegoDebug(LogCategory.Info, "JWT Header: " + ConvertFromBase64Url(jwtParts[0]));
                LEGODebugLogger.LegoDebug(LogCategory.Info, "JWT Payload: " + ConvertFromBase64Url(jwtParts[1]));
                LEGODebugLogger.LegoDebug(LogCategory.Info, "JWT Signature: " + ConvertFromBase64Url(jwtParts[2]));

                // This only logs. With no keys, the First call below throws
                // InvalidOperationException.
                if (_configurationManager.jWKSConfiguration.keys.Length < 1)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "The JWKS configuration doensý contain any keys");
                }

                JObject jwtHeader = JObject.Parse(ConvertFromBase64Url(jwtParts[0]));
                string kid = jwtHeader["kid"].Value<string>();
                string tokenAlg = jwtHeader["alg"]?.Value<string>();

                // Only RS256 ID tokens are accepted; any other or missing alg header throws.
                if (tokenAlg != "RS256")
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Only RS256 is supported for JWT signature validation");
                    throw new Exception("Unsupported JWT signature algorithm");
                }

                // The key is chosen by the token's kid header. First throws if no configured key
                // has that kid.
                JWKSKey jwksKey = _configurationManager.jWKSConfiguration.keys.Where(d => d.kid == kid).First();

                LEGODebugLogger.LegoDebug(LogCategory.Info, "JWKS alg: " + jwksKey.alg);

                // A key with no alg value is accepted, and one naming another algorithm is
                // rejected.
                if (!string.IsNullOrEmpty(jwksKey.alg) && jwksKey.alg != "RS256")
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Only RS256 is supported for JWT signature validation");
                    throw new Exception("Unsupported JWKS key algorithm");
                }

                RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider();

                LEGODebugLogger.LegoDebug(LogCategory.Info, "Exponent: " + jwksKey.e);
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Modulus: " + jwksKey.n);

                RSAParameters rsaparm = new RSAParameters();
                // The JWKS "e" and "n" values are Base64url big-endian integers, which are decoded
                // into the RSA public exponent and modulus.
                rsaparm.Exponent = ConvertFromBase64UrlToBytes(jwksKey.e);
                rsaparm.Modulus = ConvertFromBase64UrlToBytes(jwksKey.n);

                // The signing input is the header and payload exactly as received, joined by a
                // dot. Re-encoding the decoded JSON would give a different hash.
                var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(jwtParts[0] + "." + jwtParts[1]));

                rsaCryptoServiceProvider.ImportParameters(rsaparm);
                RSAPKCS1SignatureDeformatter rsaPKCS1SignatureDeformatter = new RSAPKCS1SignatureDeformatter(rsaCryptoServiceProvider);
                rsaPKCS1SignatureDeformatter.SetHashAlgorithm("SHA256");

                // PKCS#1 v1.5 verification of the SHA-256 hash with the imported public key; a
                // mismatch throws.
                if (!rsaPKCS1SignatureDeformatter.VerifySignature(hash, ConvertFromBase64UrlToBytes(jwtParts[2])))
                {
                    throw new Exception("Could not verify signature of JWT");
                }

                JObject jwtPayload = JObject.Parse(ConvertFromBase64Url(jwtParts[1]));

                string tokenNonce = jwtPayload["nonce"]?.Value<string>();
                // Ordinal comparison with the nonce from the latest GenerateAuthorizationQuery
                // call, so a token issued for an earlier request is refused.
                if (string.IsNullOrEmpty(_nonce) || !string.Equals(tokenNonce, _nonce, StringComparison.Ordinal))
                {
                    throw new Exception("ID token nonce does not match the authorization request");
                }

                string tokenIssuer = jwtPayload["iss"]?.Value<string>();
                string expectedIssuer = Convert.ToString(_configurationManager.openIDConfiguration.Issuer);
                // A trailing slash is trimmed from both sides, so an issuer text with or without a
                // final '/' still matches.
                if (tokenIssuer == null || expectedIssuer == null ||
                    !string.Equals(tokenIssuer.TrimEnd('/'), expectedIssuer.TrimEnd('/'), StringComparison.Ordinal))
                {
                    throw new Exception("ID token issuer does not match the configured issuer");
                }

                string clientId = _configurationManager.applicationConfiguration.Clientid;
                JToken audience = jwtPayload["aud"];
                // The aud claim may be a single string or an array; in both cases it must contain
                // the client id.
                bool audienceMatches = audience != null &&
                                       (audience.Type == JTokenType.Array
                                           ? audience.Values<string>().Contains(clientId)
                                           : audience.Value<string>() == clientId);
                if (!audienceMatches)
                {
                    throw new Exception("ID token audience does not match the client id");
                }

                // The tokens are stored only after every check above has passed.
                _session.SetAuthData(responseData);

                IUserProfile profile = await _profileService.Download();

                if (profile != null)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "User profile downloaded");
                    _authenticationProvider.UpdateAuthentication(profile);

                    // Listeners are notified as soon as the profile is applied, whatever the
                    // authorization level. Setting IsAuthenticated below notifies them again if
                    // the value changes.
                    if (OnAuthenticationChanged != null)
                        OnAuthenticationChanged();

                    if (SetupData.AllowGuestAccount)
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "User AuthorizationLevel expected: 10 ");
                    }
                    else
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "User AuthorizationLevel expected: 20 ");
                    }

                    LEGODebugLogger.LegoDebug(LogCategory.Info, "User AuthorizationLevel: " + _authenticationProvider.AuthorizationLevel);
                    // Same rule as in Initialize: level 20, or any level when guest accounts are
                    // allowed. A rejected level returns false without changing IsAuthenticated.
                    if (_authenticationProvider.AuthorizationLevel == 20 || SetupData.AllowGuestAccount)
                    {
                        IsAuthenticated = true;
                        return true;
                    }
                    else
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "Authenticate rejected");
                        return false;
                    }
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Download profile failed");
                    return false;
                }
            }
            else
            {
                // Any status other than 200 is treated as failure, and the exception held in the
                // response is logged.
                LEGODebugLogger.LegoDebug(LogCategory.Error, "Request failed with following exception: " + authenticationResponse.Exception);
                return false;
            }
        }

        /// <summary>
        /// Request one time token for some navigation operations
        /// </summary>
        protected async Task<string> RequestOneTimeToken()
        {
            // The path is joined to the issuer by plain string concatenation, so it goes straight
            // after the issuer text.
            string url = _configurationManager.openIDConfiguration.Issuer + "api/v1/onetimetoken/issue";

            HttpResponse response = await _httpService.Get(new Uri(url), null, null, true);

            // Both 200 and 201 count as success, and the token is read from the "ott" field of the
            // JSON body. Any other status logs and returns null.
            if (response.StatusCode == 200 || response.StatusCode == 201)
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Got response: " + response.Data);

                JObject jObj = JObject.Parse(response.Data);

                return jObj["ott"].Value<string>();
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Error, "Request failed with following exception: " + response.Exception);
            }
            return null;
        }

        /// <summary>
        /// Creates a guest account
        /// </summary>
        public async Task<bool> CreateGuestAccount()
        {
            // Without a client id or an OpenID configuration, no request is attempted.
            if (string.IsNullOrEmpty(_configurationManager.applicationConfiguration.Clientid) || _configurationManager.openIDConfiguration == null)
            {
                return false;
            }

            String returnUrl = _configurationManager.openIDConfiguration.Issuer + "api/v1/ReturnUrl/callbacksink/" + _configurationManager.applicationConfiguration.Clientid;

            LEGODebugLogger.LegoDebug(LogCategory.Info, "return url: " + returnUrl);

            // "auto" with doRegister adds the autoregister flow and no prompt, HideCloseButton or
            // experience flags. It also refreshes the verifier, nonce and redirect URI that
            // Authenticate uses.
            String fullUrl = _configurationManager.openIDConfiguration.AuthorizationEndpoint + GenerateAuthorizationQuery(returnUrl, "query", true, "auto");
            Uri theuri = new Uri(fullUrl);

            LEGODebugLogger.LegoDebug(LogCategory.Info, "theuri " + theuri);

            // make an http request manually
            using (HttpClient client = new HttpClient())
            {
                Uri uri = theuri;
                try
                {
                    // HttpClient follows redirects by default, so RequestMessage.RequestUri is the
                    // final address. That address carries the callback parameters in its query
                    // string.
                    HttpResponseMessage response = await client.GetAsync(uri);
                    Uri urifinal = response.RequestMessage.RequestUri;

                    AuthDictionary = new Dictionary<string, string>();

                    // The leading '?' is dropped, and each pair is split on '='. Values are not
                    // URL-decoded; a duplicate key makes Dictionary.Add throw; a pair without '='
                    // makes the index access throw. Only HttpRequestException is caught here.
                    var parts = urifinal.Query.ToString().Substring(1).Split('&');

                    foreach (string x in parts)
                    {
                        var parts2 = x.Split('=');
                        AuthDictionary.Add(parts2[0], parts2[1]);
                        LEGODebugLogger.LegoDebug(LogCategory.Info, $"key  = {parts2[0]}");
                    }
                }
                catch (HttpRequestException e)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, $"Http request exception: {e}");

                    return false;
                }
            }

            // The parsed parameters then go through the same token exchange and validation as the
            // browser flows.
            return await Authenticate();
        }

        public void QueueAccountDeletionCheck()
        {
            // Each call adds another handler, so calling it twice runs two checks every time the
            // app becomes active.
            _asyncProcessor.OnAppDidBecomeActiveEvent += InitiateAccountDeletionCheck;
        }

        public void InitiateAccountDeletionCheck()
        {
            LEGODebugLogger.LegoDebug(LogCategory.Info, "account deletion check");
            // The check starts without being awaited, because this handler is a synchronous event
            // callback.
            _ = Task.WhenAll(PerformAccountDeletionCheck());
        }

        private async Task PerformAccountDeletionCheck()
        {
            bool isAccountDeleted = await IsAccountDeleted();
            if (isAccountDeleted)
            {
                // Logout clears the injected session, and the global LEGORoot.session is cleared
                // as well. The two can differ when dependencies were injected through
                // InitializeForTests.
                await Logout();
                LEGORoot.session.Clear();
                if (OnAccountDeleted != null)
                    OnAccountDeleted();
            }
        }

        #region utilities

        public static string ConvertFromBase64Url(string value)
        {
            return Encoding.UTF8.GetString(ConvertFromBase64UrlToBytes(value));
        }

        public static byte[] ConvertFromBase64UrlToBytes(string value)
        {
            string data = value.Replace('-', '+').Replace('_', '/');
            // Base64url drops padding, so it is restored from the length modulo 4. Six characters
            // get "==", seven get "=", and multiples of four get none. A remainder of 1 gets
            // nothing, and Convert.FromBase64String then throws FormatException.
            var result = Convert.FromBase64String(data + ((data.Length % 4) == 2 ? "==" : (data.Length % 4) == 3 ? "=" : ""));
            return result;
        }

        #endregion utilities
    }

    public class LegoIdSettings
    {
        /// <summary>
        /// Default scopes, used unless the application configuration provides a "scopes" custom
        /// value.
        /// </summary>
        public string _scope { get; private set; } = "openid profile offline_access ott";
        public string _urlSchemePrefixIdentifier { get; private set; } = "com.lego.";

        public LegoIdSettings()
        {
            JToken val = null;
            // Every link of the global configuration chain is null-checked, so a missing
            // configuration keeps the default scope instead of throwing.
            if (LEGORoot.configurationManager != null && LEGORoot.configurationManager.applicationConfiguration != null && LEGORoot.configurationManager.applicationConfiguration.CustomValues != null &&
                LEGORoot.configurationManager.applicationConfiguration.CustomValues.TryGetValue("scopes", out val))
            {
                _scope = val.ToString();
            }
            // Assigned again with the same value as its initializer.
            _urlSchemePrefixIdentifier = "com.lego.";
        }
    }
    
    public class SessionSettings
    {
        /// <summary>
        /// Default storage key, exposed as a virtual property so a subclass can override it.
        /// </summary>
        public virtual string _authDataStorageKey { get; private set; } = "LEGOIDAuthDataKey";
    }

    public class EditorLoginSettings
    {
        public int[] supportedPorts { get; private set; }
        public EditorLoginSettings()
        {
            // The editor login supports these three fixed ports.
            supportedPorts = new[] { 37975, 10967, 27452 };
        }
    }
}
