/*
 * Tracks the signed-in user's authorization level and builds bearer-token request headers from the
 * shared session. Initialize must run first, because it copies the session and settings storage
 * from LEGORoot, and the level update and header methods use those copies. UpdateAuthentication
 * saves the level to settings storage, so a later call with no profile can restore it while a
 * session is still active. IsTokenExpired decodes the access token's JWT payload to read its exp
 * claim. RefreshSession asks the session to refresh and raises ReceivedUnauthorized when the
 * refresh does not return 200 or 201.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LEGO.IntegrationSDK.Base;
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.LEGOID.Profile;
using LEGO.IntegrationSDK.Utils;
using Newtonsoft.Json;

namespace LEGO.IntegrationSDK.LEGOID
{
    public class AuthenticationProvider : IAuthenticationProvider
    {
        private ISession                  _session;
        private ISettingsStorage           _settingsStorage;

        private bool                      _refeshInProgress;
        public  int                       AuthorizationLevel    { get; private set;}

        private const string               AuthorizationLevelStorageKey = "LEGOIDAuthorizationLevel";

        public void Initialize()
        {
            _session = LEGORoot.session;
            _settingsStorage = LEGORoot.settingsStorage;
        }

        /// <summary>
        /// The level is chosen in priority order. A supplied profile wins and is saved. With no
        /// profile but an active session, the saved level is restored, defaulting to 0 when nothing
        /// was saved. Otherwise the level falls to 0.
        /// </summary>
        public void UpdateAuthentication(IUserProfile userProfile)
        {
            //Update authentication with new UserProfile
            if(userProfile != null)
            {
                AuthorizationLevel = (int)userProfile.AccountLevel;
                _settingsStorage.SetInt(AuthorizationLevelStorageKey, AuthorizationLevel);
            }
            else if (_session.HasActiveSession())
            {
                //Only update local session data
                AuthorizationLevel = _settingsStorage.GetInt(AuthorizationLevelStorageKey, 0);                
            }
            else
            {
                AuthorizationLevel = 0;
            }
        }

        /// <summary>
        /// Returns the HttpRequest authentication header
        /// </summary>
        public KeyValuePair<string, string> GetAuthenticationToken(Uri uri)
        {
            // The uri argument is ignored, and the token is read on each call, so headers built
            // after a refresh carry the new token.
            return new KeyValuePair<string, string> ("Authorization", "Bearer " + _session.AccessToken);
        }

        /// <summary>
        /// This reads LEGORoot.session directly, so it does not depend on Initialize having run.
        /// </summary>
        public bool IsTokenExpired()
        {
            if (LEGORoot.session == null || LEGORoot.session.AccessToken == null)
            {
                return true;
            }
            // A JWT is header.payload.signature, so fewer than two sections means there is no
            // payload, which is treated as expired.
            var tokenSections = LEGORoot.session.AccessToken.Split('.');
            if (tokenSections.Length < 2)
            {
                return true;
            }
            // The payload is base64url, so it is mapped to standard base64 and padded to a
            // multiple of 4. For example, a length of 22 gives 22 % 4 = 2, so "==" is appended to
            // reach 24.
            tokenSections[1] = tokenSections[1].Replace('-', '+').Replace('_', '/');
            var padding = tokenSections[1].Length % 4;
            if (padding > 0) {
                tokenSections[1] += new string('=', 4 - padding);
            }

            var payload = Convert.FromBase64String(tokenSections[1]);
            var jsonPayload = new JsonTextReader(new StringReader(System.Text.Encoding.UTF8.GetString(payload)));

            // Reads JSON tokens until the last non-null token value is "exp" or the reader runs
            // out. Tokens with a null Value, such as StartObject, leave val unchanged.
            bool hasElements = false;
            var val = "";
            do
            {
                hasElements = jsonPayload.Read();
                if(jsonPayload.Value != null)
                {
                    val = jsonPayload.Value.ToString();
                }
            }
            while((val != "exp") && hasElements);

            // The token after the "exp" property name is its value, in Unix seconds, and it is
            // compared in local time. An exp equal to or before now counts as expired, and a
            // missing exp is also treated as expired.
            hasElements = jsonPayload.Read();
            if(hasElements)
            {
                var exp = long.Parse(jsonPayload.Value.ToString());
                var val_date = DateTimeOffset.FromUnixTimeSeconds (exp).LocalDateTime;
                var now_date = DateTime.Now;
                var validExp = DateTime.Compare(val_date, now_date);
                if (validExp > 0)
                {
                    return false;
                } else
                {
                    return true;
                }
            } else
            {
                return true;
            }
        }

        public async Task<HttpResponse> RefreshSession()
        {

            _refeshInProgress = true;
            HttpResponse result = await _session.Refresh();

            // Only 200 and 201 count as success. Any other status, including other 2xx codes,
            // notifies subscribers of ReceivedUnauthorized.
            if(result.StatusCode == 200 || result.StatusCode == 201)
            {
                _refeshInProgress = false;
            } else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Refresh unsuccessful, notifying unauthorized");
                NotifyReceivedUnauthorized();
            }

            return result;
        }

        public event UnauthorizedReceivedEventHandler ReceivedUnauthorized;

        private void NotifyReceivedUnauthorized()
        {
            // Raise the event in a thread-safe manner using the '?.' operator.
            ReceivedUnauthorized?.Invoke();
        }

        /// <summary>
        /// True only after Initialize and with a non-empty token. Expiry is not checked here.
        /// </summary>
        public bool HasTokens()
        {
            return _session != null && !string.IsNullOrEmpty(_session.AccessToken);
        }
    }
}
