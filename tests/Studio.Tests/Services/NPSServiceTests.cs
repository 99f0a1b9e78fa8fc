/*
 * Drives the build-mode scene's quit path. When the survey is due, quitting shows an invitation
 * window whose Yes button opens one survey link and then lets the program quit. When it is not
 * due, the program quits with no window. OpenURLHandler is replaced to catch the opened links, and
 * xUnit's per-test Dispose sets it back to null.
 */
using System;
using System.Collections.Generic;
using Script.Patcher;
using Studio.Tests.BFF;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Services
{
    /// <summary>
    /// The satisfaction survey invitation the build-mode scene offers as the program quits.
    /// </summary>
    public class NPSServiceTests : System.IDisposable
    {
        // The links these tests catch go back to the browser stand-in for the tests after them.
        public void Dispose() => UnityEngine.Application.OpenURLHandler = null;

        [Fact]
        public void WhenDueTheInvitationOpensTheBackendsSurveyLinkOnYesAndThenQuits()
        {
            using var backend = BackendStandIn.Start();
            var container = EditorScene.Load(out _);
            var survey = container.Resolve<global::Preferences>().NPSConfig;
            // Setting the last survey 91 days back makes the invitation due.
            survey.LastSurveyingDateTime = DateTime.UtcNow.AddDays(-91);
            // Waits until the backend's survey link has reached the preferences before quitting.
            EditorScene.RunFramesUntil(() => survey.URL_LogOut.StartsWith("https://www.maker.example/survey/"));
            var opened = new List<string>();
            UnityEngine.Application.OpenURLHandler = opened.Add;

            GameWorld.Current.ExitStudio();
            EditorScene.RunFramesUntil(() => UnityEngine.Object.FindObjectOfType<NPSSurveyInvitationWindow>() != null);
            PlayerLoopStandIn.RunFrame();
            // UICamera.Notify sends OnClick to the window's Panel/Yes object, as a real click
            // would.
            UICamera.Notify(UnityEngine.Object.FindObjectOfType<NPSSurveyInvitationWindow>().transform.Find("Panel/Yes").gameObject, "OnClick", null);

            var version = container.Resolve<IStudioVersionInfoService>().ClientVersionInfo.version.VersionString;
            // The signed-in or signed-out survey, by the sign-in state earlier tests leave, with the version added.
            Assert.Matches(@"^https://www\.maker\.example/survey/studio\.page\?signedIn=(true|false)&hv1=appVersionNo~" + System.Text.RegularExpressions.Regex.Escape(version) + "$", Assert.Single(opened));
            Assert.False(survey.IsShowInvitationDialog);
            // RunFrame returning false means the program has quit after the answer.
            Assert.False(PlayerLoopStandIn.RunFrame(), "the program did not quit");
            PlayerLoopStandIn.Run(maxFrames: 1);
        }

        [Fact]
        public void WhenNotDueTheProgramQuitsWithoutTheInvitation()
        {
            EditorScene.Load(out _);

            GameWorld.Current.ExitStudio();
            // Frames run until RunFrame reports that the program has quit; the assert below then
            // shows no invitation came first.
            EditorScene.RunFramesUntil(() => !PlayerLoopStandIn.RunFrame());

            Assert.Null(UnityEngine.Object.FindObjectOfType<NPSSurveyInvitationWindow>());
            PlayerLoopStandIn.Run(maxFrames: 1);
        }
    }
}
