/*
 * Exercises the older home screen directly: the filter bar built from bare GameObjects,
 * GalleryItemManager's model list and image fetch, the model detail's private date formatter
 * reached by reflection, and the mapping of an older UserAccount to the data model. WaitFor here
 * polls on the calling thread and does not run player-loop frames.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Script.Supports.StudioPath;
using Studio.Application.Mapping;
using Studio.PriviNexAPI.Models.Account;
using Studio.Tests.BFF;
using UnityEngine;
using Xunit;

namespace Studio.Tests.HomeScreen
{
    /// <summary>
    /// The older home screen's logic (widget kit and older online API): filters, the gallery fetch against the
    /// stand-in backend, date strings and the older account mapping.
    /// </summary>
    public class OldHomeScreenTests
    {
        private static void WaitFor(Func<bool> ready)
        {
            // Polls every 20 ms for at most 20 seconds.
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!ready() && DateTime.UtcNow < deadline)
                Thread.Sleep(20);
            // Checks once more after the loop, so a timeout fails with a message and a late
            // success still passes.
            Assert.True(ready(), "not ready in time");
        }

        [Fact]
        public void OldHomeFiltersShowTheStoredChoiceAndStoreTheChosenItem()
        {
            HostScene.LoadFirstScene(out _);
            var config = global::Preferences.Instance.HomeScreenConfig;
            // The stored period filter is set before the component is wired, so the period label
            // has to show the stored choice.
            config.Filter_Published = (int)HomeScreenPref.PublishedFilter.FilterByPastWeek;
            var go = new GameObject("Filters");
            var filters = go.AddComponent<HomeScreen_Filters>();
            // Builds one popup with a label, a collider and a listener. The listener goes out
            // through the out parameter, so it lands straight in the component's field.
            SBPopupListRoot Popup(string name, out UIEventListener listener)
            {
                var popup = new GameObject(name);
                popup.transform.SetParent(go.transform);
                popup.AddComponent<UILabel>();
                popup.AddComponent<BoxCollider>();
                listener = popup.AddComponent<UIEventListener>();
                return popup.AddComponent<SBPopupListRoot>();
            }
            filters.m_PopUpRoot_Category = Popup("Category", out filters.m_Listener_Category);
            filters.m_PopUpRoot_Sort = Popup("Sort", out filters.m_Listener_Sort);
            filters.m_PopUpRoot_Period = Popup("Period", out filters.m_Listener_Period);
            filters.m_PopUpRoot_DisplayFilter = Popup("Display", out filters.m_Listener_DisplayFilter);
            // One frame runs so the component can set itself up with all four popups in place
            // before anything is selected.
            PlayerLoopStandIn.RunFrame();
            var space = new GameObject("Space").AddComponent<SBMenuItem>();
            space.OriginalText = "Space";
            // The item is matched by its OriginalText, and the choice must be stored in the config
            // as the Space category.
            filters.m_PopUpRoot_Category.Select(space);

            Assert.Equal("Past week", filters.m_PopUpRoot_Period.GetComponent<UILabel>().text);
            Assert.Equal((int)HomeScreenPref.CategoryType.Space, config.Filter_CategoryType);
            // The sort popup is laid out to the left of the period popup.
            Assert.True(filters.m_PopUpRoot_Sort.transform.localPosition.x < filters.m_PopUpRoot_Period.transform.localPosition.x);
        }

        [Fact]
        public void OldHomeGalleryListsACategoryWithThumbnailsAndDetails()
        {
            using var backend = BackendStandIn.Start();
            HostScene.LoadFirstScene(out _).Resolve<CachedGalleryDataDirectory>();
            var gallery = GalleryItemManager.Instance;
            try
            {
                // Polls with these exact arguments until the list for the Space category, sorted
                // by views, is ready. GetModelList then reads that list.
                WaitFor(() => gallery.IsReadyToGetModelList(1, 50, (int)HomeScreenPref.SortType.Views, 1, 0, 0,
                    (int)HomeScreenPref.CategoryType.Space, "", 0));
                var list = gallery.GetModelList(1);
                var thumbnail = list.arrModels[0].dmMainThumb.url;
                WaitFor(() => gallery.IsReadyToImage(thumbnail));
                var detail = new StudioModelInfo { ModelBasic = list.arrModels[0] }.ModelDetail;

                Assert.Equal(new[] { 102, 111 }, list.arrModels.Select(m => m.idModel).OrderBy(id => id));
                Assert.Equal(2, list.nTotalCnt);
                // The backend serves a 4-pixel-wide thumbnail.
                Assert.Equal(4, gallery.GetImage(thumbnail).width);
                Assert.Equal(list.arrModels[0].strModelName, detail.strModelName);
                Assert.Equal(2, detail.arrImages.Length);
            }
            finally
            {
                // The singleton manager is terminated even when an assertion fails, so its state
                // does not carry into other tests.
                gallery.Terminate();
            }
        }

        [Fact]
        public void OldHomeDateStringsAreEasternTimeWithTheUSSummerRule()
        {
            var go = new GameObject("Detail");
            // Because the object is inactive, the component's Awake and OnEnable do not run, so
            // only the formatting method is exercised.
            go.SetActive(false);
            var detail = go.AddComponent<HomeScreen_ModelDetail>();
            var method = typeof(HomeScreen_ModelDetail).GetMethod("GenerateDateString", BindingFlags.Instance | BindingFlags.NonPublic);
            // The private method takes Unix milliseconds. Each input is a UTC time that is parsed
            // and converted before the call.
            string At(string utc) => (string)method.Invoke(detail, new object[] { DateTimeOffset.Parse(utc).ToUnixTimeMilliseconds() });

            // 15:30 UTC becomes 10:30AM at five hours behind, and 11:30AM EDT at four hours behind
            // once the summer rule applies. 20:05 UTC becomes 03:05PM, which shows a 12-hour clock
            // with the hour padded to two digits.
            Assert.Equal("Mar 7, 2026, 10:30AM EST", At("2026-03-07T15:30:00Z"));
            Assert.Equal("Mar 8, 2026, 11:30AM EDT", At("2026-03-08T15:30:00Z"));
            Assert.Equal("Nov 1, 2026, 10:30AM EST", At("2026-11-01T15:30:00Z"));
            Assert.Equal("Dec 14, 2026, 03:05PM EST", At("2026-12-14T20:05:00Z"));
        }

        [Fact]
        public void OldHomeAccountNumberBecomesTheUserIdAndItsSignInNameTheUsername()
        {
            // The two names cross over: UserNumber becomes the data model's UserId, and the
            // account's UserId becomes its Username.
            var user = new UserAccount { UserNumber = "1001", UserId = "TestBuilder" }.MapToDataModel();

            Assert.Equal("1001", user.UserId);
            Assert.Equal("TestBuilder", user.Username);
        }
    }
}
