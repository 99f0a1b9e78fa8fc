/*
 * Runs the LEGO ID account flows from the Unity editor by opening the system browser and catching
 * the redirect on a local HTTP listener. Each flow picks a free loopback port for its redirect
 * URI, builds an authorization, account-page or VPC URL around it, and hands both to
 * PerformBrowserAction or PerformBrowserActionForLogin. Those helpers start an HttpListener, open
 * the URL, and wait for one request on a background thread stored in _thread, while WaitAndExecute
 * polls until that thread ends or the timeout passes. The posted form data is parsed into
 * AuthRequestData and AuthDictionary, after which the callers refresh the session, download the
 * profile or authenticate, returning 200 on success and 417 or null on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LEGO.IntegrationSDK.Base.Configuration;
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.LEGOID.Profile;
using LEGO.IntegrationSDK.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LEGO.IntegrationSDK.LEGOID
{
    /// <summary>
    /// Overrides the base service's redirect and browser hooks for the editor; every browser action
    /// overwrites the shared _thread field, and the wait condition reads that field, so only one
    /// browser action can be tracked at a time.
    /// </summary>
    public class EditorLEGOIDService : LEGOIDService
    {
        /// <summary>
        /// Thread blocked in HttpListener.GetContext for the current browser action; the wait
        /// condition reads this field on each poll, and WaitAndExecute sets it to null on timeout.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Supplies the ports that GetRedirectUri tries, in list order.
        /// </summary>
        public EditorLoginSettings _editorLoginSettings = new EditorLoginSettings();
        public event Action OnAccountDeletionCheck;

        /// <summary>
        /// Gets the redirect URI for editor login. Checks the next port from the supported ports and sets that as the return url
        /// </summary>
        protected override string GetRedirectUri()
        {
            // Stays an empty string if every supported port is taken.
            var redirectUrl = "";
            var assignedPort = -1;
            foreach (var port in _editorLoginSettings.supportedPorts)
            {
                if (!PortInUse(port))
                {
                    redirectUrl = "http://127.0.0.1:" + port;
                    assignedPort = port;
                    break;
                }
            }

            // Only logs; callers still receive the empty string and build their URLs with it.
            if (assignedPort is -1) LEGODebugLogger.LegoDebug(LogCategory.Error, "All supported ports in use");

            return redirectUrl;
        }

        /// <summary>
        /// This will initiate the VPC flow, it will redirect and wait for the flow to return to the server
        /// </summary>
        /// <returns></returns>
        public override async Task<HttpResponse> InitiateVPC()
        {
            var redirectUrl = GetRedirectUri();

            // A null token skips the browser step entirely and ends in a fresh 417 response.
            var oneTimeToken = await RequestOneTimeToken();

            if (oneTimeToken != null)
            {
                // The URL is the vpcservice endpoint plus getyourparents, the client id and the
                // escaped redirect URI, with the one-time token last after '#', so it travels as a
                // fragment rather than in the query.
                var register_url =
                    _configurationManager.applicationConfiguration.Endpoints["vpcservice"] + "getyourparents?appContext=true&clientid=" +
                    _configurationManager.applicationConfiguration.Clientid +
                    "&returnUrl=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(redirectUrl) + "#" + oneTimeToken;

                // useTimeout is false here, so the wait lasts until the browser posts back and the
                // value 100 has no effect.
                var response = await PerformBrowserAction(register_url, redirectUrl, false, 100);

                if (response.StatusCode is 200)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "_session.Refresh");
                    // A 200 from the browser step only means the listener got a request; the
                    // session refresh and profile download that follow pick up the changed
                    // account, and either failing turns the result into 417.
                    response = await _session.Refresh();
                    if (response.StatusCode is 200)
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "_profileService.Download");
                        var profile = await _profileService.Download();
                        if (profile != null)
                        {
                            LEGODebugLogger.LegoDebug(LogCategory.Info, "_authenticationProvider.UpdateAuthentication");
                            _authenticationProvider.UpdateAuthentication(profile);
                            return response;
                        }

                        LEGODebugLogger.LegoDebug(LogCategory.Info,
                            "Profile download failed with following exception: " + response.Exception);
                        response.StatusCode = 417;
                        return response;
                    }

                    LEGODebugLogger.LegoDebug(LogCategory.Info,
                        "Session refresh failed with following exception: " + response.Exception);
                    response.StatusCode = 417;
                    return response;
                }

                LEGODebugLogger.LegoDebug(LogCategory.Error,
                    "Browser action failed with following exception: Timeout");
                return response;
            }

            LEGODebugLogger.LegoDebug(LogCategory.Info, "One time token request failed");
            return new HttpResponse
            {
                StatusCode = 417
            };
        }

        public override async Task<HttpResponse> InitiateVPCAsyncFlow()
        {
            var redirectUrl = GetRedirectUri();

            var oneTimeToken = await RequestOneTimeToken();

            if (oneTimeToken != null)
            {
                var register_url =
                    _configurationManager.applicationConfiguration.Endpoints["vpcservice"] + "api/v2/Flow/StartJourney?appContext=true&clientid=" +
                    _configurationManager.applicationConfiguration.Clientid +
                    "&returnUrl=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(redirectUrl) + "#" + oneTimeToken;

                // Unlike InitiateVPC, the result goes back as is, with no session refresh or
                // profile download.
                var response = await PerformBrowserAction(register_url, redirectUrl, false, 100);

                if(response.StatusCode is 200)
                {
                    return response;
                }
                       
                LEGODebugLogger.LegoDebug(LogCategory.Error,
                    "Browser action failed with following exception: Timeout");
                return response;
            }

            LEGODebugLogger.LegoDebug(LogCategory.Info, "One time token request failed");
            return new HttpResponse
            {
                StatusCode = 417
            };
        }
        
        /// <summary>
        /// Register a play account for this user
        /// </summary>
        public override async Task<HttpResponse> RegisterPlayAccount(bool useTimeout = true, int timeoutInSeconds = 300)
        {
            var redirectUrl = GetRedirectUri();

            // The third GenerateAuthorizationQuery argument is true for the registration flows and
            // false for login and the account pages.
            var form = "play";

            // Open system browser for user login to website
            var response = await PerformBrowserAction(_configurationManager.openIDConfiguration.AuthorizationEndpoint +
                                                      GenerateAuthorizationQuery(redirectUrl, "form_post", true, form),
                redirectUrl, useTimeout,timeoutInSeconds);

            if (response.StatusCode is 200)
            {
                // Authenticate runs after the browser action has filled AuthDictionary from the
                // posted form; a false result keeps the response but changes its status to 417.
                if (await Authenticate())
                    return response;

                LEGODebugLogger.LegoDebug(LogCategory.Warning, "Authentification failed");
                response.StatusCode = 417;
                return response;
            }

            LEGODebugLogger.LegoDebug(LogCategory.Info, "Browser action failed with following exception: Timeout");
            return response;
        }

        /// <summary>
        /// Start register flow
        /// </summary>
        public override async Task<HttpResponse> Register(bool adult, bool useTimeout = true,
            int timeoutInSeconds = 300, bool hideExternalLogin = false)
        {
            var redirectUrl = GetRedirectUri();
            // The adult flag only chooses the form value passed to GenerateAuthorizationQuery.
            var form = "child";
            if (adult)
                form = "adult";

            // Open system browser for user login to website
            var response = await PerformBrowserAction(_configurationManager.openIDConfiguration.AuthorizationEndpoint +
                                                      GenerateAuthorizationQuery(redirectUrl, "form_post", true, form, hideExternalLogin),
                redirectUrl, useTimeout, timeoutInSeconds);

            if (response.StatusCode is 200)
            {
                if (await Authenticate()) 
                    return response;
                
                LEGODebugLogger.LegoDebug(LogCategory.Warning, "Authentification failed");
                response.StatusCode = 417;
                return response;
            }

            LEGODebugLogger.LegoDebug(LogCategory.Info, "Browser action failed with following exception: Timeout");
            return response;
        }

        /// <summary>
        /// Start login flow
        /// </summary>
        public override async Task<HttpResponse> Login(bool adult, bool useTimeout = true, int timeoutInSeconds = 100,
            bool hideExternalLogin = false)
        {
            var redirectUrl = GetRedirectUri();
            var form = "child";
            if (adult)
                form = "adult";

            // Login uses its own browser helper, which authenticates before answering the browser
            // so the page can be sent to a success or failure URL.
            return await PerformBrowserActionForLogin(_configurationManager.openIDConfiguration.AuthorizationEndpoint +
                                                      GenerateAuthorizationQuery(redirectUrl, "form_post", false, form, hideExternalLogin),
                redirectUrl, useTimeout, timeoutInSeconds);
        }

        /// <summary>
        /// Start editprofile flow
        /// </summary>
        public override async Task<HttpResponse> EditProfile(bool useTimeout = true, int timeoutInSeconds = 300)
        {
            var redirectUrl = GetRedirectUri();

            // The account pages reuse the authorization query with form "child" appended to the
            // configured page URL through BuildUrl.
            var url = BuildUrl(_configurationManager.urlConfiguration.EditAccountPage,
                GenerateAuthorizationQuery(redirectUrl, "form_post", false, "child", false));

            // Queued before the browser opens, so the deletion check is queued even when the
            // browser flow then times out or fails.
            QueueAccountDeletionCheck();

            // Open system browser to editing profile page
            var response = await PerformBrowserAction(url, redirectUrl, useTimeout, timeoutInSeconds);
            
            if (response.StatusCode is 200)
            {
                var profile = await _profileService.Download();
                if (profile != null)
                {
                    _authenticationProvider.UpdateAuthentication(profile); 
                    return response;
                }

                LEGODebugLogger.LegoDebug(LogCategory.Error, "Profile download failed");
                // Failures in the account-page flows return null rather than a 417 response, so
                // callers must check for null.
                return null;
            }
            LEGODebugLogger.LegoDebug(LogCategory.Error,
                "Browser action failed with following exception: " + response.Exception);
            return null;
        }

        /// <summary>
        /// Open the profile security page (legoid settings)
        /// </summary>
        public override async Task<HttpResponse> OpenProfileSecurity(bool useTimeout = true, int timeoutInSeconds = 300)
        {
            var redirectUrl = GetRedirectUri();
            // The security page is built from DeleteLiteAccountPage.
            var url = BuildUrl(_configurationManager.urlConfiguration.DeleteLiteAccountPage,
                GenerateAuthorizationQuery(redirectUrl, "form_post", false, "child", false));
            
            QueueAccountDeletionCheck();

            var response = await PerformBrowserAction(url, redirectUrl, useTimeout, timeoutInSeconds);

            if (response.StatusCode is 200)
            {
                var profile = await _profileService.Download();
                if (profile != null)
                {
                    _authenticationProvider.UpdateAuthentication(profile); 
                    return response;
                }
                
                LEGODebugLogger.LegoDebug(LogCategory.Error, "Profile download failed");
                return null;
            }
            
            LEGODebugLogger.LegoDebug(LogCategory.Error,
                "Browser action failed with following exception: " + response.Exception);
            return null;
        }
        
        /// <summary>
        /// Open the account deletion page
        /// </summary>
        public override async Task<HttpResponse> OpenAccountDeletion(bool useTimeout = true, int timeoutInSeconds = 300)
        {
            var redirectUrl = GetRedirectUri();
            // The same steps as OpenProfileSecurity, but against DeleteAccountPage.
            var url = BuildUrl(_configurationManager.urlConfiguration.DeleteAccountPage,
                GenerateAuthorizationQuery(redirectUrl, "form_post", false, "child", false));
            
            QueueAccountDeletionCheck();

            var response = await PerformBrowserAction(url, redirectUrl, useTimeout, timeoutInSeconds);

            if (response.StatusCode is 200)
            {
                var profile = await _profileService.Download();
                if (profile != null)
                {
                    _authenticationProvider.UpdateAuthentication(profile); 
                    return response;
                }
                
                LEGODebugLogger.LegoDebug(LogCategory.Error, "Profile download failed");
                return null;
            }
            
            LEGODebugLogger.LegoDebug(LogCategory.Error,
                "Browser action failed with following exception: " + response.Exception);
            return null;
        }

        /// <summary>
        /// Used to emulate browser actions by opening the system defualt browser and waiting for that browser to
        /// fill the callback url with data.
        /// </summary>
        /// <param name="url">The url to open</param>
        /// <param name="returnurl">The expected return url when authenticated</param>
        /// <param name="timeoutInSeconds">Time in seconds until the browser should time out</param>
        protected override async Task<HttpResponse> PerformBrowserAction(string url, string returnurl, bool useTimeout = true, int timeoutInSeconds = 100)
        {
            // httpResp only gets a status when something fails; on success the wait result is
            // returned instead.
            var httpResp = new HttpResponse();

            LEGODebugLogger.LegoDebug(LogCategory.Info, "before thread" + returnurl);
            var server = StartListenerAndOpenURL(url, returnurl, httpResp);
            // A listener that failed to start leaves httpResp at 417 with its exception, and no
            // browser has been opened.
            if (server == null) return httpResp;
            _thread = new Thread(() =>
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "thread start");
                try
                {
                    // GetContext blocks this thread until the browser hits the redirect URI; only
                    // that first request is handled before the listener stops.
                    var context = server.GetContext();
                    var request = context.Request;
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "Got request: " + request);
                    if (request.HasEntityBody)
                    {
                        AuthRequestData = GetPostData(request);
                        AuthDictionary = new Dictionary<string, string>();
                        // Splits the form body into pairs, e.g. "code=abc&state=xyz" gives
                        // code→abc and state→xyz; values are stored without URL decoding, "a=b=c"
                        // keeps only a→b, a pair with no '=' throws when index 1 is read, and a
                        // repeated key throws in Add, both ending in the catch as 417.
                        var keyValuePairs = AuthRequestData.Split('&');
                        foreach (var kvp in keyValuePairs)
                        {
                            var tempKvp = kvp.Split('=');
                            AuthDictionary.Add(tempKvp[0], tempKvp[1]);
                        }

                        LEGODebugLogger.LegoDebug(LogCategory.Info, "Post data: " + AuthRequestData);
                    }
                    var response = context.Response;

                    // This helper always sends the browser to the failed_agegate_url custom value;
                    // when the key is missing, failureUrl is null, Append adds nothing and the
                    // href is empty.
                    LEGORoot.configurationManager.applicationConfiguration.CustomValues.TryGetValue("failed_agegate_url", out var failureUrl);
                    var responseString = new StringBuilder();
                    responseString.Append("<html><head><script>setTimeout(function(){ window.location.href = '");
                    responseString.Append(failureUrl);
                    responseString.Append("'; }, 0);");
                    responseString.Append("</script></head></html>");
                    var returnString = responseString.ToString();
                    var buffer = Encoding.UTF8.GetBytes(returnString);
                    // The content length is set before the body is written so the browser gets the
                    // exact size of the redirect page.
                    response.ContentLength64 = buffer.Length;
                    var outputPlayer = response.OutputStream;
                    outputPlayer.Write(buffer, 0, buffer.Length);
                    outputPlayer.Close();
                    // The thread returns right after this, which is what the wait below watches
                    // for.
                    server.Stop();
                }
                catch (Exception ex)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Error: " + ex.Message);
                    // Errors are recorded on httpResp, which the return below prefers over the
                    // wait result.
                    httpResp.StatusCode = 417;
                    httpResp.Exception = ex;
                }
            });
            _thread.Start();
            LEGODebugLogger.LegoDebug(LogCategory.Info, "after thread start");

            // Polls once a second; the timeout is timeoutInSeconds in milliseconds, e.g. 100 gives
            // 100000 ms, and values above 2147483 overflow the int product.
            var waitResp = await WaitAndExecute(() => { return !_thread.IsAlive; }, 1000, 1000 * timeoutInSeconds, useTimeout);
            // A thread error wins even though the wait reports 200, because the thread ends
            // normally after catching it.
            return httpResp.Exception != null ? httpResp : waitResp;
        }

        protected async Task<HttpResponse> PerformBrowserActionForLogin(string url, string returnurl,
            bool useTimeout = true, int timeoutInSeconds = 100)
        {
            var httpResp = new HttpResponse();

            LEGODebugLogger.LegoDebug(LogCategory.Info, "before thread" + returnurl);
            var server = StartListenerAndOpenURL(url, returnurl, httpResp);
            if (server == null) return httpResp;
            // Written by the thread and read on the calling thread only after the wait reports
            // that the thread has finished.
            HttpListenerContext context = null;
            _thread = new Thread(() =>
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "thread start");
                try
                {
                    // Only the wait for a request runs on this thread; parsing, authentication and
                    // the reply happen after the wait returns.
                    context = server.GetContext();
                }
                catch (Exception ex)
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Error: " + ex.Message);
                }
            });
            _thread.Start();
            LEGODebugLogger.LegoDebug(LogCategory.Info, "after thread start");

            httpResp = await WaitAndExecute(() => { return !_thread.IsAlive; }, 1000, 1000 * timeoutInSeconds, useTimeout);

            // On timeout no request is read or answered, and the method only stops the listener.
            if (httpResp.StatusCode == 200)
            {
                var request = context.Request;
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Got request: " + request);
                if (request.HasEntityBody)
                {
                    AuthRequestData = GetPostData(request);
                    AuthDictionary = new Dictionary<string, string>();
                    var keyValuePairs = AuthRequestData.Split('&');
                    foreach (var kvp in keyValuePairs)
                    {
                        var tempKvp = kvp.Split('=');
                        AuthDictionary.Add(tempKvp[0], tempKvp[1]);
                    }

                    LEGODebugLogger.LegoDebug(LogCategory.Info, "Post data: " + AuthRequestData);
                }

                // AuthDictionary is only replaced when the request has a body; this method does
                // not clear it beforehand.
                if (AuthDictionary != null)
                {
                    var authSuccess = await Authenticate();
                    // Login counts as authenticated only for an adult profile, e.g. a successful
                    // Authenticate for a child account still leaves IsAuthenticated false and the
                    // browser is sent to failed_agegate_url.
                    IsAuthenticated = authSuccess && LEGORoot.profileService.UserProfile.IsAdult;
                }
                else
                {
                    // With no parsed form data the user is logged out.
                    await Logout();
                }


                var response = context.Response;
                JToken returnUrl = "";
                // Picks the page the immediate redirect script below sends the browser to, using
                // the same script shape as PerformBrowserAction.
                if (IsAuthenticated)
                    LEGORoot.configurationManager.applicationConfiguration.CustomValues.TryGetValue("success_url", out returnUrl);
                else
                    LEGORoot.configurationManager.applicationConfiguration.CustomValues.TryGetValue("failed_agegate_url", out returnUrl);


                var responseString = new StringBuilder();
                responseString.Append("<html><head><script>setTimeout(function(){ window.location.href = '");
                responseString.Append(returnUrl);
                responseString.Append("'; }, 0);");
                responseString.Append("</script></head></html>");
                var returnString = responseString.ToString();
                var buffer = Encoding.UTF8.GetBytes(returnString);
                response.ContentLength64 = buffer.Length;
                var outputPlayer = response.OutputStream;
                outputPlayer.Write(buffer, 0, buffer.Length);
                outputPlayer.Close();
            }
            // Runs after success and timeout alike, so the listener's port is released either way.
            server.Stop();
            // The result reflects only the wait; the authentication outcome is reported through
            // IsAuthenticated.
            return httpResp;
        }

        public override async Task<HttpResponse> Upgrade(bool adult, bool useTimeout = true, int timeoutInSeconds = 300)
        {
            var response = new HttpResponse();

            // upgrade only possible if account does not have "play" scope yet
            if (_authenticationProvider.AuthorizationLevel <= 10)
            {
                // An authorization level of 10 or below goes through the upgrade page with a
                // one-time token.
                var redirectUrl = GetRedirectUri();

                var oneTimeToken = await RequestOneTimeToken();

                if (oneTimeToken != null)
                {

                    // GenerateUpgradeQuery carries the redirect URI, the one-time token and the
                    // adult flag.
                    var url = BuildUrl(_configurationManager.urlConfiguration.UpgradeAccountPage,
                        GenerateUpgradeQuery(redirectUrl, oneTimeToken, adult));

                    response = await PerformBrowserAction(url, redirectUrl, useTimeout, timeoutInSeconds);

                    if (response.StatusCode is 200)
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "_session.Refresh");
                        response = await _session.Refresh();
                        if (response.StatusCode is 200)
                        {
                            LEGODebugLogger.LegoDebug(LogCategory.Info, "_profileService.Download");
                            var profile = await _profileService.Download();
                            if (profile != null)
                            {
                                LEGODebugLogger.LegoDebug(LogCategory.Info, "_authenticationProvider.UpdateAuthentication");
                                _authenticationProvider.UpdateAuthentication(profile);
                                LEGODebugLogger.LegoDebug(LogCategory.Info, "AUTH LEVEL = " + _authenticationProvider.AuthorizationLevel);
                                // The upgrade counts only if the downloaded profile puts the level
                                // at exactly 20.
                                if (_authenticationProvider.AuthorizationLevel == 20)
                                {
                                    IsAuthenticated = true;
                                    return response;
                                }
                                LEGODebugLogger.LegoDebug(LogCategory.Error, "Authentification level failed");
                                // Every failure in the upgrade path returns null rather than a
                                // response.
                                return null;
                            }
                            LEGODebugLogger.LegoDebug(LogCategory.Error, "Download profile failed");
                            return null;
                        }

                        LEGODebugLogger.LegoDebug(LogCategory.Error,
                            "Session refresh failed with following exception: " + response.Exception);
                        return null;
                    }

                    LEGODebugLogger.LegoDebug(LogCategory.Error,
                        "Browser action failed with following exception: " + response.Exception);
                    return null;
                }

                LEGODebugLogger.LegoDebug(LogCategory.Error, "Request one time token failed");
                return null;
            }

            // Reached when the level is above 10; e.g. an authenticated level 20 or higher gets
            // 200 at once, while level 15, or any level when IsAuthenticated is false, ends in
            // null.
            if (IsAuthenticated && (_authenticationProvider.AuthorizationLevel >= 20))
            {
                response.StatusCode = 200;
                return response;
            }

            LEGODebugLogger.LegoDebug(LogCategory.Error,
                "Current user not logged in and therefore cannot have a play account");
            return null;
        }

        /// <summary>
        /// Attempts to extract POST data from a HttpListenerRequest
        /// </summary>
        private string GetPostData(HttpListenerRequest request)
        {
            if (!request.HasEntityBody)
            {
                return null;
            }

            // Both using blocks dispose the request stream once the body is read, so the body can
            // be read only once per request.
            using (var body = request.InputStream)
            {
                // The body is decoded with the encoding the request declares.
                using (var reader = new StreamReader(body, request.ContentEncoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Check a port is being used by another request
        /// </summary>
        /// <param name="port">The port to check</param>
        /// <returns>boolean indicating if the port is in use</returns>
        private bool PortInUse(int port)
        {
            using var client = new System.Net.Sockets.TcpClient();
            try
            {
                // Connecting to loopback succeeds only if something is already listening on the
                // port; any failure, refused or otherwise, counts as free.
                client.Connect(IPAddress.Loopback, port);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the redirect listener, then sends the browser to url; a listener that can't start fails the
        /// browser action with its own error (and null).
        /// </summary>
        static HttpListener StartListenerAndOpenURL(string url, string returnurl, HttpResponse response)
        {
            var server = new HttpListener();
            // HttpListener prefixes must end in '/', so one is appended to the redirect URI.
            server.Prefixes.Add(returnurl + "/");
            LEGODebugLogger.LegoDebug(LogCategory.Info, "Starting server");
            try
            {
                // The listener is started before the URL is opened so it is ready when the browser
                // redirects back.
                server.Start();
            }
            catch (Exception ex)
            {
                LEGODebugLogger.LegoDebug(LogCategory.Error, "Redirect listener failed to start: " + ex.Message);
                response.StatusCode = 417;
                response.Exception = ex;
                return null;
            }
            LEGODebugLogger.LegoDebug(LogCategory.Info, "Opening url:" + url);
            // Application.OpenURL hands the URL to the system's default browser.
            Application.OpenURL(url);
            return server;
        }

        /// <summary>
        /// Polls condition on the thread pool every frequency milliseconds; the result is 200 once
        /// it holds, or 417 with a TimeoutException if timeout milliseconds pass first.
        /// </summary>
        public async Task<HttpResponse> WaitAndExecute(Func<bool> condition, int frequency = 100,
            int timeout = 999999, bool useTimeout = true)
        {
            var response = new HttpResponse();
            var waitTask = Task.Run(async () =>
            {
                while (!condition()) await Task.Delay(frequency);
            });
            if (useTimeout)
            {
                // Task.WhenAny returns whichever task finishes first; if it is the delay, the
                // polling task keeps running and _thread is cleared.
                if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
                {
                    _thread = null;
                    response.StatusCode = 417;
                    response.Exception = new TimeoutException();
                    return response;
                }
                response.StatusCode = 200;
                return response;
            }

            // Without a timeout the only task awaited is the polling task, so this waits until the
            // condition holds.
            if (waitTask != await Task.WhenAny(waitTask))
            {
                _thread = null;
                response.StatusCode = 417;
                response.Exception = new TimeoutException();
                return response;
            }

            response.StatusCode = 200;
            return response;
        }
    }
}
