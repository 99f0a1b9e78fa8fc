/*
 * Requests a nickname change for the signed-in user by posting a GraphQL mutation, with the
 * session's bearer token, to an endpoint taken from the application configuration. The endpoint
 * URL is filled in only when LEGORoot raises OnInitializeDone, so ChangeNickName must run after
 * that event. A flag lets each instance get one accepted request. The flag is set before the post
 * and cleared only when the response status is 400 or higher, which allows a retry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LEGO.IntegrationSDK.Base;
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LEGO.IntegrationSDK.LEGOID
{
    public class DisplayNameService
    {
        private IHttpService _httpService;
        private bool _nnChangeStarted = false;
        private string _url;

        private static string GetRequestStatusesListQuery => @"query RequestStatusesListQuery {
                    requestStatusesList(limit: 1) {
                        items {
                            status
                            requestId
                            nickname
                            language
                            createdAt
                            accountId
                        }
                      }
                    }";

        /// <summary>
        /// GraphQL mutation that takes the language and nickname as required variables and returns
        /// the request's id and status.
        /// </summary>
        private static string GetRequestNicknameChangeMutation => @"mutation RequestNicknameChangeMutation($language: String!, $nickname: String!) {
                  requestNicknameChange(language: $language, nickname: $nickname) {
                    requestId
                    status
                  }
                }";

        public DisplayNameService(IHttpService httpService)
        {
            _httpService = httpService;
            LEGORoot.OnInitializeDone += OnLEGORootInit;
        }

        public bool CanRequestNickNameChange()
        {
            return !_nnChangeStarted;
        }

        public async Task ChangeNickName(string nickname, Action<bool> callback)
        {
            // Once a change has been accepted, or while one is pending, the call returns without
            // invoking the callback.
            if (CanRequestNickNameChange())
            {
                string access_token = LEGORoot.session.AccessToken;
                string account_id = LEGORoot.profileService.UserProfile.UserID;

                // Empty credentials are rejected before any request is sent. The flag is not set,
                // so the call can be retried after login.
                if (access_token.Length == 0 || account_id.Length == 0)
                {
                    callback(false);
                    Debug.LogError("A valid JWT Token needs to be provided, please login before trying to change the nickname.");
                    return;
                }

                var variables = new JObject();

                // Builds a tag from the current locale, for example Language "en" and Region "US"
                // give "en-US".
                variables.Add("language", LEGORoot.localizationManager.CurrentLocale.Language + "-" + LEGORoot.localizationManager.CurrentLocale.Region);
                variables.Add("nickname", nickname);

                // The body follows the usual GraphQL-over-HTTP JSON shape: {"query": ...,
                // "variables": {...}}.
                var contents = new JObject();
                contents.Add("query", GetRequestNicknameChangeMutation);
                contents.Add("variables", variables);

                // The flag is set before awaiting, so a second call made while this post is in
                // flight is refused.
                _nnChangeStarted = true;

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers["Authorization"] = "Bearer " + access_token;

                var result = await _httpService.Post(new Uri(_url), contents.ToString(), headers: headers);

                // Any status below 400 counts as success. The flag stays set, so later calls on
                // this instance are refused.
                if (result.StatusCode < 400)
                {
                    callback(true);
                }
                else
                {
                    // Logs the exception if there is one, otherwise the response data. Clearing
                    // the flag allows another attempt.
                    Debug.Log(result.Exception?.ToString() ?? result.Data);
                    callback(false);
                    _nnChangeStarted = false;
                }
            }
        }

        private void OnLEGORootInit()
        {
            if (LEGORoot.configurationManager.applicationConfiguration != null)
            {
                // The cast requires Endpoints to be a Dictionary<string, JToken>. A missing
                // "displaynameservice" key throws KeyNotFoundException.
                var endpoints_tokens = (Dictionary<string, JToken>)LEGORoot.configurationManager.applicationConfiguration.Endpoints;
                _url = endpoints_tokens["displaynameservice"].ToString();
            }
            // Only an error is logged here. With _url still null, new Uri(_url) in ChangeNickName
            // throws ArgumentNullException.
            if (string.IsNullOrEmpty(_url))
            {
                LEGODebugLogger.LegoDebug(LogCategory.Error, "Missing Display Name Service endpoint. Please make sure you have a valid URL inside your application configuration.");
            }
        }
    }
}
