/*
 * Drives the sign-in, registration, upgrade, VPC and account-page flows. Each opens a page in the
 * native browser and waits until the page answers through the app's URL scheme or is closed. Each
 * flow first subscribes OnAuthReply and OnAuthViewClosed and clears the two completion flags. It
 * then calls PerformBrowserAction, which opens the URL and polls those flags through
 * WaitAndExecute. Both handlers unsubscribe themselves, so every browser action must subscribe
 * again first. After the wait returns 200, a flow follows up with Authenticate, a session refresh
 * or a profile download, and reports its own failures as status 417.
 */
using LEGO.IntegrationSDK.Base;
using LEGO.IntegrationSDK.Base.Networking;
using System.Threading.Tasks;
using System;
using LEGO.IntegrationSDK.Utils;
using UnityEngine.Networking;
using System.Collections.Generic;
using Newtonsoft.Json;
using LEGO.IntegrationSDK.LEGOID.Models;
using LEGO.IntegrationSDK.LEGOID.Profile;

namespace LEGO.IntegrationSDK.LEGOID
{
    /// <summary>
    /// Uses state inherited from LEGOIDService, such as _asyncProcessor, _session, _profileService,
    /// _authenticationProvider, AuthDictionary and IsAuthenticated, which the flows and the two
    /// callbacks share.
    /// </summary>
    public class NativeLEGOIDService : LEGOIDService
    {
        /// <summary>
        /// Set by OnAuthReply when the browser calls back, and one of the two conditions that end
        /// the wait in PerformBrowserAction. It must be reset to false before each browser action,
        /// or a value left over from an earlier flow ends the new wait at once.
        /// </summary>
        private bool _receivedAuthData = false;
        /// <summary>
        /// Set by OnAuthViewClosed when the user closes the browser view. It ends the same wait, so
        /// the wait's 200 on its own does not tell a reply from a cancel.
        /// </summary>
        private bool _userCancelAuthData = false;
        public NativeLEGOIDService()
        {
        }

        /// <summary>
        /// Opens the VPC service's getyourparents page with a one-time token, then refreshes the
        /// session. Only if the refresh succeeds does it download the profile and update the
        /// authentication provider. The refresh status, not the browser wait, decides what is
        /// returned.
        /// </summary>
        public async override Task<HttpResponse> InitiateVPC()
        {
            _asyncProcessor.OnAuthEvent += OnAuthReply;
            _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
            _receivedAuthData = false;
            _userCancelAuthData = false;

            string redirectUrl = GetRedirectUri();
            // A null nonce means the one-time token request failed, and the flow then returns 417
            // without opening the browser.
            string nonce = await RequestOneTimeToken();
            if( nonce != null )
            {
                // The return URL is escaped inside the query, and the nonce is appended after '#'
                // as the URL fragment. useTimeout is false, so this waits until the page replies
                // or is closed, and the wait's own result is not kept.
                await PerformBrowserAction(_configurationManager.applicationConfiguration.Endpoints["vpcservice"] + "getyourparents?appContext=true&clientid=" + _configurationManager.applicationConfiguration.Clientid + "&returnUrl=" + UnityWebRequest.EscapeURL(redirectUrl) + "#" + nonce, redirectUrl, false);
                // A failed refresh returns the token endpoint's answer, which has neither 200 nor
                // 201 and takes the failure branch.
                HttpResponse resp = await _session.Refresh() ?? new HttpResponse();
                // A null profile leaves the provider unchanged, but the successful refresh
                // response is still returned.
                if( resp.StatusCode == 200 || resp.StatusCode == 201 )
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "_session.Refresh");
                    IUserProfile userProfile = await _profileService.Download();
                    if( userProfile != null )
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "_profileService.Download");
                        _authenticationProvider.UpdateAuthentication(userProfile);
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "_authenticationProvider.UpdateAuthentication");
                    }
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "Request failed with the following exception: " + resp.Exception);
                }
                return resp;
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "One time token request failed");
                return new HttpResponse() { StatusCode = 417 };
            }
        }

        /// <summary>
        /// Uses the same setup as InitiateVPC but starts the StartJourney flow. It returns the
        /// browser wait's result directly, with no session refresh or profile download afterwards.
        /// </summary>
        public async override Task<HttpResponse> InitiateVPCAsyncFlow()
        {
            _asyncProcessor.OnAuthEvent += OnAuthReply;
            _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
            _receivedAuthData = false;
            _userCancelAuthData = false;
            string redirectUrl = GetRedirectUri();
            string nonce = await RequestOneTimeToken();
            if( nonce != null )
            {
                return await PerformBrowserAction(_configurationManager.applicationConfiguration.Endpoints["vpcservice"] + "api/v2/Flow/StartJourney?appContext=true&" + "clientid=" + _configurationManager.applicationConfiguration.Clientid + "&returnUrl=" + UnityWebRequest.EscapeURL(redirectUrl) + "#" + nonce, redirectUrl, false);
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "One time token request failed");
                return new HttpResponse() { StatusCode = 417 };
            }
        }

        /// <summary>
        /// Opens the authorization endpoint for registration with box "adult" or "child". Once the
        /// wait returns 200 it runs Authenticate, and an Authenticate failure turns the browser
        /// response into 417. Unlike Login, this method does not inspect AuthDictionary first, so a
        /// closed view that ends the wait with 200 still reaches Authenticate.
        /// </summary>
        public async override Task<HttpResponse> Register(bool adult, bool useTimeout = true, int timeoutInSeconds = 300, bool hideExternalLogin = false)
        {
            _asyncProcessor.OnAuthEvent += OnAuthReply;
            _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
            _receivedAuthData = false;
            _userCancelAuthData = false;

            string selectedRedirectUri = GetRedirectUri();

            string box = "child";
            if (adult)
            {
                box = "adult";
            }

            // Example: with the default 300 seconds and useTimeout true, PerformBrowserAction
            // waits at most 300000 ms, checking the flags every 100 ms.
            HttpResponse response = await PerformBrowserAction(_configurationManager.openIDConfiguration.AuthorizationEndpoint + GenerateAuthorizationQuery(selectedRedirectUri, "query", true, box, hideExternalLogin), selectedRedirectUri, useTimeout, timeoutInSeconds);
            if (response.StatusCode == 200)
            {
                if (await Authenticate())
                {
                    return response;
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Warning, "Authentification failed");
                    response.StatusCode = 417;
                    return response;
                }
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Request failed with following exception: " + response.Exception);
                return response;
            }
        }

        string GetScheme()
        {
            return _legoidSettings._urlSchemePrefixIdentifier + _configurationManager.applicationConfiguration.Experience;
        }

        /// <summary>
        /// Registers with box "play" and follows the same steps and status handling as Register. It
        /// differs only in that hideExternalLogin is not passed and failures are logged as errors.
        /// </summary>
        public async override Task<HttpResponse> RegisterPlayAccount(bool useTimeout = true, int timeoutInSeconds = 300)
        {
            _asyncProcessor.OnAuthEvent += OnAuthReply;
            _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
            _receivedAuthData = false;
            _userCancelAuthData = false;
            string selectedRedirectUri = GetRedirectUri();
            string box = "play";

            HttpResponse response = await PerformBrowserAction(_configurationManager.openIDConfiguration.AuthorizationEndpoint + GenerateAuthorizationQuery(selectedRedirectUri, "query", true, box), selectedRedirectUri, useTimeout, timeoutInSeconds);
            if (response.StatusCode == 200)
            {
                if (await Authenticate())
                    return response;
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Warning, "Authentification failed");
                    response.StatusCode = 417;
                    return response;
                }
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Error, "Request failed with following exception: " + response.Exception);
                return response;
            }
        }

        /// <summary>
        /// Signs the user in. The wait returns 200 both for a reply and for a closed view, so the
        /// outcome is read from AuthDictionary instead. OnAuthViewClosed leaves it empty, and an
        /// "error" key marks a failed reply; either case returns a new HttpResponse without
        /// authenticating. The default timeout here is 100 seconds, against 300 in the other flows.
        /// </summary>
        public async override Task<HttpResponse> Login(bool adult, bool useTimeout = true, int timeoutInSeconds = 100, bool hideExternalLogin = false)
        {
            _asyncProcessor.OnAuthEvent += OnAuthReply;
            _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
            _receivedAuthData = false;
            _userCancelAuthData = false;
            
            string selectedRedirectUri = GetRedirectUri();

            string box = "child";
            if (adult)
            {
                box = "adult";
            }

            HttpResponse response = await PerformBrowserAction(_configurationManager.openIDConfiguration.AuthorizationEndpoint + GenerateAuthorizationQuery(selectedRedirectUri, "query", false, box, hideExternalLogin), selectedRedirectUri, useTimeout, timeoutInSeconds);
            LEGODebugLogger.LegoDebug(LogCategory.Warning, "Browser finished");


            if (response.StatusCode == 200)
            {
                // This test catches null, empty (closed view) and error replies, so only a
                // non-empty reply without "error" reaches Authenticate.
                if (AuthDictionary != null && AuthDictionary.Count > 0 && !AuthDictionary.ContainsKey("error"))
                {
                    bool authResult = await Authenticate();
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "auth level = " + _authenticationProvider.AuthorizationLevel);
                    if (authResult)
                    {
                        // IsAuthenticated is set only here and in Upgrade. A failed Authenticate
                        // instead calls Logout and returns a new response rather than the browser
                        // one.
                        IsAuthenticated = true;
                        return response;
                    }
                    else
                    {
                        await Logout();
                        return new HttpResponse();;
                    }
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "user cancelled signin");
                    return new HttpResponse();
                }
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Request failed with following exception: " + response.Exception);
                return response;
            }
        }

        /// <summary>
        /// Opens the edit-account page with an authorization query for box "child". It then
        /// downloads the profile again so the authentication provider reflects the account after
        /// the page, and a null profile turns into 417. OpenProfileSecurity and OpenAccountDeletion
        /// take the same steps with a different page.
        /// </summary>
        public async override Task<HttpResponse> EditProfile(bool useTimeout = true, int timeoutInSeconds = 300)
        {
            _asyncProcessor.OnAuthEvent += OnAuthReply;
            _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
            _receivedAuthData = false;
            _userCancelAuthData = false;


            string selectedRedirectUri = GetRedirectUri();

            string url = BuildUrl(_configurationManager.urlConfiguration.EditAccountPage, GenerateAuthorizationQuery(selectedRedirectUri, "query", false, "child"));
            // QueueAccountDeletionCheck runs before the browser opens, in each of the three
            // account-page flows.
            QueueAccountDeletionCheck();
            HttpResponse response = await PerformBrowserAction(url, selectedRedirectUri, useTimeout, timeoutInSeconds);
            if (response.StatusCode == 200)
            {
                IUserProfile userProfile = await _profileService.Download();
                if (userProfile != null)
                {
                    _authenticationProvider.UpdateAuthentication(userProfile);
                    return response;
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "Download failed with following exception: " + response.Exception);
                    response.StatusCode = 417;
                    return response;
                }
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Request failed with following exception: " + response.Exception);
                return response;
            }
        }

        /// <summary>
        /// Takes the same steps as EditProfile, using the DeleteLiteAccountPage URL.
        /// </summary>
        public async override Task<HttpResponse> OpenProfileSecurity(bool useTimeout = true, int timeoutInSeconds = 300)
        {
            _asyncProcessor.OnAuthEvent += OnAuthReply;
            _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
            _receivedAuthData = false;
            _userCancelAuthData = false;


            string selectedRedirectUri = GetRedirectUri();

            string url = BuildUrl(_configurationManager.urlConfiguration.DeleteLiteAccountPage, GenerateAuthorizationQuery(selectedRedirectUri, "query", false, "child"));
            QueueAccountDeletionCheck();
            HttpResponse response = await PerformBrowserAction(url, selectedRedirectUri, useTimeout, timeoutInSeconds);
            if (response.StatusCode == 200)
            {
                IUserProfile userProfile = await _profileService.Download();
                if (userProfile != null)
                {
                    _authenticationProvider.UpdateAuthentication(userProfile);
                    return response;
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "Download failed with following exception: " + response.Exception);
                    response.StatusCode = 417;
                    return response;
                }
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Request failed with following exception: " + response.Exception);
                return response;
            }
        }

        /// <summary>
        /// Takes the same steps as EditProfile, using the DeleteAccountPage URL. The profile
        /// download afterwards runs whenever the wait returns 200, whatever happened in the page.
        /// </summary>
        public async override Task<HttpResponse> OpenAccountDeletion(bool useTimeout = true, int timeoutInSeconds = 300)
        {
            _asyncProcessor.OnAuthEvent += OnAuthReply;
            _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
            _receivedAuthData = false;
            _userCancelAuthData = false;


            string selectedRedirectUri = GetRedirectUri();

            string url = BuildUrl(_configurationManager.urlConfiguration.DeleteAccountPage, GenerateAuthorizationQuery(selectedRedirectUri, "query", false, "child"));
            QueueAccountDeletionCheck();
            HttpResponse response = await PerformBrowserAction(url, selectedRedirectUri, useTimeout, timeoutInSeconds);
            if (response.StatusCode == 200)
            {
                IUserProfile userProfile = await _profileService.Download();
                if (userProfile != null)
                {
                    _authenticationProvider.UpdateAuthentication(userProfile);
                    return response;
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "Download failed with following exception: " + response.Exception);
                    response.StatusCode = 417;
                    return response;
                }
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Info, "Request failed with following exception: " + response.Exception);
                return response;
            }
        }

        /// <summary>
        /// The same value is sent to the server as returnUrl and passed to PerformBrowserAction as
        /// selectedRedirectUri.
        /// </summary>
        protected override string GetRedirectUri()
        {
            return GetScheme() + "://authresponse";
        }

        /// <summary>
        /// Opens the URL, then waits until OnAuthReply or OnAuthViewClosed sets its flag, polling
        /// every 100 ms, with timeoutInSeconds converted to milliseconds. It returns 200 once a
        /// flag is set, or 417 with a TimeoutException if the time runs out first.
        /// </summary>
        protected override async Task<HttpResponse> PerformBrowserAction(string url, string selectedRedirectUri, bool useTimeout = true, int timeoutInSeconds = 100)
        {
            LEGODebugLogger.LegoDebug(LogCategory.Info, "Opening url:" + url);
            SmartWebBrowser.WebBrowser.Open(url);
            return await WaitAndExecute(() => { return _receivedAuthData || _userCancelAuthData; }, 100, 1000 * timeoutInSeconds, useTimeout);
        }

        /// <summary>
        /// Upgrades an account. At authorization level 10 or below it runs the upgrade page with a
        /// one-time token, and an authenticated user at level 20 or above gets 200 at once. Any
        /// other case gets 417, such as a level above 10 but below 20, or an unauthenticated user.
        /// The upgrade succeeds only if the level equals exactly 20 after the wait, the refresh and
        /// the profile download.
        /// </summary>
        public async override Task<HttpResponse> Upgrade(bool adult, bool useTimeout = true, int timeoutInSeconds = 300)
        {
            HttpResponse rsp = new HttpResponse();

            if( _authenticationProvider.AuthorizationLevel <= 10 )
            {
                string redirectUrl = GetRedirectUri();
                string nonce = await RequestOneTimeToken();

                if( nonce != null )
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "RequestOneTimeToken");
                    // Handlers are subscribed only once the token has been obtained, so a failed
                    // token request leaves no subscription behind.
                    _asyncProcessor.OnAuthEvent += OnAuthReply;
                    _asyncProcessor.OnViewClosedEvent += OnAuthViewClosed;
                    _receivedAuthData = false;
                    _userCancelAuthData = false;
                    string url = BuildUrl(_configurationManager.urlConfiguration.UpgradeAccountPage, GenerateUpgradeQuery(redirectUrl, nonce, adult));
                    rsp = await PerformBrowserAction(url, redirectUrl, useTimeout, timeoutInSeconds);

                    // Each later failure sets the status to 417 on the response of the step that
                    // failed, while a failed browser wait keeps its own status.
                    if( rsp.StatusCode == 200 )
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "_session.Refresh");
                        // rsp is replaced by the refresh response, so a successful upgrade returns
                        // the refresh response, not the browser one.
                        rsp = await _session.Refresh() ?? new HttpResponse();
                        if( rsp.StatusCode == 200 )
                        {
                            LEGODebugLogger.LegoDebug(LogCategory.Info, "_profileService.Download");
                            IUserProfile userProfile = await _profileService.Download();
                            if( userProfile != null )
                            {
                                LEGODebugLogger.LegoDebug(LogCategory.Info, "_authenticationProvider.UpdateAuthentication");
                                _authenticationProvider.UpdateAuthentication(userProfile);
                                LEGODebugLogger.LegoDebug(LogCategory.Info, "AUTH LEVEL = " + _authenticationProvider.AuthorizationLevel );
                                if( _authenticationProvider.AuthorizationLevel == 20 )
                                {
                                    IsAuthenticated = true;
                                    return rsp;
                                }
                                else
                                {
                                    LEGODebugLogger.LegoDebug(LogCategory.Info, "AuthorizationLevel failed with following exception: " + rsp.Exception);
                                    rsp.StatusCode = 417;
                                    return rsp;
                                }
                            }
                            else
                            {
                                LEGODebugLogger.LegoDebug(LogCategory.Info, "Download profile failed with following exception: " + rsp.Exception);
                                rsp.StatusCode = 417;
                                return rsp;
                            }
                        }
                        else
                        {
                            LEGODebugLogger.LegoDebug(LogCategory.Info, "Session refresh failed with following exception: " + rsp.Exception);
                            rsp.StatusCode = 417;
                            return rsp;
                        }
                    }
                    else
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Info, "Browser action failed with following exception: " + rsp.Exception);
                        return rsp;
                    }
                }
                else
                {
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Request token failed with following exception: " + rsp.Exception);
                    // A failed token request returns null here instead of an HttpResponse.
                    return null;
                }
            }
            else if( IsAuthenticated && _authenticationProvider.AuthorizationLevel >= 20 )
            {
                rsp.StatusCode = 200;
                return rsp;
            }
            else
            {
                LEGODebugLogger.LegoDebug(LogCategory.Error, "Current user not logged in and therefore cannot have a play account");
                rsp.StatusCode = 417;
                return rsp;
            }
        }

        /// <summary>
        /// Polls condition every frequency milliseconds on a thread-pool task and returns 200 once
        /// it holds. With useTimeout, the polling races Task.Delay(timeout). If the delay wins, the
        /// result is 417 with a TimeoutException, and the polling task keeps running until the
        /// condition becomes true. Without useTimeout, the method returns only after the condition
        /// holds. Example: frequency 100 and timeout 100000 check about ten times a second for up
        /// to 100 seconds.
        /// </summary>
        public async static Task<HttpResponse> WaitAndExecute(Func<bool> condition, int frequency = 100, int timeout = 999999, bool useTimeout = true)
        {
            HttpResponse response = new HttpResponse();

            var waitTask = Task.Run(async () =>
            {
                while (!condition()) await Task.Delay(frequency);
            });

            if (useTimeout)
            {
                if (waitTask != await Task.WhenAny(waitTask, Task.Delay(timeout)))
                {
                    response.StatusCode = 417;
                    response.Exception = new TimeoutException();
                    return response;
                }
                response.StatusCode = 200;
                return response;
            }
            else
            {
                if (waitTask != await Task.WhenAny(waitTask))
                {
                    response.StatusCode = 417;
                    response.Exception = new TimeoutException();
                    return response;
                }
                response.StatusCode = 200;
                return response;
            }
        }

        /// <summary>
        /// Receives the redirect's query string and splits it on '&amp;' and '=' into
        /// AuthDictionary, so "code=abc&amp;state=xyz" gives code→abc and state→xyz. Only the keys
        /// are logged. A null or empty reply leaves AuthRequestData and AuthDictionary unchanged,
        /// but it still unsubscribes, dismisses the view and sets the flag, so the wait ends as
        /// though a reply had arrived.
        /// </summary>
        public void OnAuthReply(string response)
        {
            LEGODebugLogger.LegoDebug(LogCategory.Info, "OnAuthReply");
            if( !string.IsNullOrEmpty(response))
            {
                AuthRequestData = response;
                AuthDictionary = new Dictionary<string, string>();
                string[] items = AuthRequestData.Split('&');
                for (int i = 0; i < items.Length; ++i)
                {
                    string[] record = items[i].Split('=');
                    AuthDictionary.Add(record[0], record[1]);
                    LEGODebugLogger.LegoDebug(LogCategory.Info, "key  = " + record[0]);
                }
                LEGODebugLogger.LegoDebug(LogCategory.Info, "NativeLEGOID auth reply received");
            }

            // Unsubscribing here ties each subscription to a single browser action. The flag is
            // set last, after AuthDictionary is filled and the view is dismissed.
            _asyncProcessor.OnAuthEvent -= OnAuthReply;
            _asyncProcessor.OnViewClosedEvent -= OnAuthViewClosed;
            SmartWebBrowser.WebBrowser.DismissNativeView();
            _receivedAuthData = true;
        }

        /// <summary>
        /// Marks the flow as cancelled and replaces AuthDictionary with an empty one, which Login
        /// reads as a cancelled sign-in. Unlike OnAuthReply, it does not dismiss the native view.
        /// </summary>
        public void OnAuthViewClosed()
        {
            LEGODebugLogger.LegoDebug(LogCategory.Info, "OnAuthViewClosed");
            AuthDictionary = new Dictionary<string, string>();
            _userCancelAuthData = true;
            _asyncProcessor.OnAuthEvent -= OnAuthReply;
            _asyncProcessor.OnViewClosedEvent -= OnAuthViewClosed;
        }
    }
}
