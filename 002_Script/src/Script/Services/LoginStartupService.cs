/*
 * Restores a saved login at startup. If the session already holds an access token, Initialize
 * starts a fire-and-forget login that first asks the third-party status service whether the login
 * backend is available. When it is, the saved token is passed to the access-token service to log
 * in. When it is not, a maintenance dialog is shown instead and no login is attempted.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.Application.Services;
using Script.UI_Script.Toolkit.Views;
using LEGO.IntegrationSDK.LEGOID;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class LoginStartupService : ILoginStartupService, IInitializable
    {
        private readonly IBffAccessTokenService _bffAccessTokenService;
        private readonly IThirdPartyServicesStatusService _thirdPartyServicesStatusService;
        private readonly ISession _session;
        private readonly IOkayDialog.Factory _okayDialogFactory;

        public LoginStartupService(IBffAccessTokenService bffAccessTokenService, IThirdPartyServicesStatusService thirdPartyServicesStatusService,
            ISession session, IOkayDialog.Factory okayDialogFactory)
        {
            _bffAccessTokenService = bffAccessTokenService;
            _thirdPartyServicesStatusService = thirdPartyServicesStatusService;
            _session = session;
            _okayDialogFactory = okayDialogFactory;
        }
        
        public async UniTask LoginWithSavedInfoAsync()
        {
            // Guards direct calls: an empty token logs an error and returns without contacting any
            // service.
            if (string.IsNullOrEmpty(_session.AccessToken))
            {
                Debug.LogError("Trying to load saved login info with no info saved.");
                return;
            }
            bool isPriviNexServiceAvailable = await _thirdPartyServicesStatusService.IsPriviNexServiceAvailableAsync();
            
            if (!isPriviNexServiceAvailable)
            {
                await ShowWarningMessage();
            }
            else
            {
                await _bffAccessTokenService.LoginWithLEGOAccessTokenAsync(_session.AccessToken); 
            }
            
        }
        
        private async UniTask ShowWarningMessage()
        {
            // Resumes on the next Update step of the player loop, so the dialog is created there
            // rather than inside the caller's current step.
            await UniTask.Yield(PlayerLoopTiming.Update);
            
            _okayDialogFactory.Create(
                new IOkayDialog.InitializationData()
                {
                    Title = "Maintenance Time",
                    Content =
                        "Login to PriviNex is temporary unavailable due to server maintenance. Please try it later.",
                });
        }

        public void Initialize()
        {
            
            if(!string.IsNullOrEmpty(_session.AccessToken))
               LoginWithSavedInfoAsync().Forget();
        }
    }
}
