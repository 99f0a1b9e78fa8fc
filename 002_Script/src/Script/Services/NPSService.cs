/*
 * Shows a survey invitation window. When the user accepts, it opens a survey link chosen by
 * sign-in state with the client version added, then records the survey time in preferences. The
 * optional callback runs after accepting, declining or cancelling.
 */
using System;
using LEGO.IntegrationSDK.LEGOID;
using Script.Patcher;
using Studio.Application;

namespace Script.Services
{
    public class NPSService : INPSService
    {
        /// <summary>
        /// {0} receives the signed-in or signed-out survey URL and {1} the client version. The
        /// version is joined with &amp;, so it is added as a further query parameter to the
        /// configured URL.
        /// </summary>
        const string k_NPSURLFormat = "{0}&hv1=appVersionNo~{1}";
        
        readonly Preferences _preferences;
        readonly IStudioVersionInfoService _studioVersionInfoService;
        readonly IURLOpener _urlOpener;
        readonly ILEGOIDService _legoIDService;

        public NPSService(Preferences preferences,IStudioVersionInfoService studioVersionInfoService,IURLOpener urlOpener, ILEGOIDService legoIDService)
        {
            _preferences = preferences;
            _studioVersionInfoService = studioVersionInfoService;
            _urlOpener = urlOpener;
            _legoIDService = legoIDService;
        }

        public void ShowInvitation(Action callback = null)
        {
            var surveyInvitationWindow = NPSSurveyInvitationWindow.Instantiate(0);

            surveyInvitationWindow.onSubmit += isOkay =>
            {
                if (isOkay)
                {
                    // The sign-in state at the moment of submission picks which configured URL is
                    // used.
                    string npsUrl = string.Format(k_NPSURLFormat, _legoIDService.IsAuthenticated
                        ? _preferences.NPSConfig.URL_LogIn : _preferences.NPSConfig.URL_LogOut,_studioVersionInfoService.ClientVersionInfo.version);
                    _urlOpener.OpenURL(npsUrl);
                    // The survey time is recorded only when the link is opened, not on decline or
                    // cancel.
                    _preferences.NPSConfig.UpdateSurveyingDateTime();
                }

                // Runs for both accept and decline submissions.
                callback?.Invoke();
            };

            surveyInvitationWindow.onCancel += () => { callback?.Invoke(); };
        }
    }
}
