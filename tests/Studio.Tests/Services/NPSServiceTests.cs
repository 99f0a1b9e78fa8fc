using System;
using System.Collections.Generic;
using Script.Patcher;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Services
{
    /// <summary>
    /// The satisfaction survey invitation the build-mode scene offers as the program quits.
    /// </summary>
    public class NPSServiceTests
    {
        [Fact]
        public void WhenDueTheInvitationOpensTheSurveyOnOkayAndThenQuits()
        {
            var container = EditorScene.Load(out _);
            var survey = container.Resolve<global::Preferences>().NPSConfig;
            survey.LastSurveyingDateTime = DateTime.UtcNow.AddDays(-91);
            var opened = new List<string>();
            UnityEngine.Application.OpenURLHandler = opened.Add;

            GameWorld.Current.ExitStudio();
            EditorScene.RunFramesUntil(() => UnityEngine.Object.FindObjectOfType<NPSSurveyInvitationWindow>() != null);
            UnityEngine.Object.FindObjectOfType<NPSSurveyInvitationWindow>().Submit(true);

            var version = container.Resolve<IStudioVersionInfoService>().ClientVersionInfo.version.VersionString;
            // The login or logout survey, by the sign-in state earlier tests leave, with the version added.
            Assert.Matches(@"^http://127\.0\.0\.1/nps/log(in|out)\?&hv1=appVersionNo~" + System.Text.RegularExpressions.Regex.Escape(version) + "$", Assert.Single(opened));
            Assert.False(survey.IsShowInvitationDialog);
            Assert.False(PlayerLoopStandIn.RunFrame(), "the program did not quit");
            PlayerLoopStandIn.Run(maxFrames: 1);
        }

        [Fact]
        public void WhenNotDueTheProgramQuitsWithoutTheInvitation()
        {
            EditorScene.Load(out _);

            GameWorld.Current.ExitStudio();
            EditorScene.RunFramesUntil(() => !PlayerLoopStandIn.RunFrame());

            Assert.Null(UnityEngine.Object.FindObjectOfType<NPSSurveyInvitationWindow>());
            PlayerLoopStandIn.Run(maxFrames: 1);
        }
    }
}
