using System;
using System.IO;
using System.Linq;
using System.Threading;
using Script.Preference;
using Studio.Host;
using Studio.UI.Services;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.Startup
{
    /// <summary>
    /// The first scene with its start-up sequence, run frame by frame; the test answers its dialogs.
    /// </summary>
    public class StartupScene
    {
        public StartupScene(string root = null, bool consentAnswered = true, string version = null, Action<string> beforeLoad = null)
        {
            Root = root ?? Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName());
            StudioHost.Prepare(Root);
            if (version != null)
            {
                UnityEngine.Application.SetProductInfo(null, null, version);
            }

            beforeLoad?.Invoke(Root);
            LEGO.IntegrationSDK.LEGORoot.session?.Clear();
            SceneManager.LoadScene(0);
            Container = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            Panel = ((ViewRootFactory)Container.Resolve<IViewRootFactory>()).Panel;
            if (consentAnswered)
            {
                Container.Resolve<IUnityAnalyticsPreferences>().HasDisplayedOptInDialog.Value = true;
            }
        }

        public string Root { get; }

        public DiContainer Container { get; }

        public VisualElement Panel { get; }

        public bool InBuildScene => SceneManager.GetActiveScene().buildIndex == 1;

        /// <summary>
        /// The open view's element of that name, if a view holding one is open.
        /// </summary>
        public T Find<T>(string name) where T : VisualElement => Panel.Q<T>(name);

        /// <summary>
        /// Runs frames until the condition holds.
        /// </summary>
        public void RunUntil(Func<bool> condition, int timeoutSeconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                UnityEngine.PlayerLoopStandIn.RunFrame();
                Thread.Sleep(5);
            }

            Assert.True(condition(), "the start did not get there in time");
        }

        /// <summary>
        /// Runs until a view with a button of that name is open, and clicks it.
        /// </summary>
        public void Click(string buttonName)
        {
            RunUntil(() => Find<VisualElement>(buttonName) != null);
            Click(Find<VisualElement>(buttonName));
        }

        public static void Click(VisualElement element)
        {
            using (var evt = ClickEvent.GetPooled())
            {
                evt.target = element;
                element.SendEvent(evt);
            }
        }

        /// <summary>
        /// Confirms each critical notification until the build scene is loaded; returns their titles.
        /// </summary>
        public string[] ConfirmNotificationsUntilBuildScene()
        {
            var titles = new System.Collections.Generic.List<string>();
            RunUntil(() => InBuildScene || Find<Button>("ConfirmButton") != null);
            while (!InBuildScene)
            {
                Assert.Single(Panel.Query<Button>("ConfirmButton").ToList());
                titles.Add(Find<Label>("TitleLabel").text);
                Click("ConfirmButton");
                RunUntil(() => InBuildScene || Find<Button>("ConfirmButton") != null);
            }

            return titles.ToArray();
        }
    }
}
