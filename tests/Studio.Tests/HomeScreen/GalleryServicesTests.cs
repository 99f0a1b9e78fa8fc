/*
 * Calls the home screen's gallery, featured item, inventory and category services, resolved from
 * the first scene's container. A backend is started for each test and disposed at its end. Each
 * async call is driven by running frames until its task is done. Signing in through
 * BffAccessTokenServiceTests.SignIn changes what the backend returns, such as likes and the user's
 * own models.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Script.Preference;
using Script.Services;
using Script.Services.FeaturedItems;
using Script.Services.GalleryCategoryService;
using Script.Services.Inventory;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.Tests.BFF;
using UnityEngine;
using Xunit;

namespace Studio.Tests.HomeScreen
{
    /// <summary>
    /// The home screen's services as the start binds them, against the stand-in backend.
    /// </summary>
    public class GalleryServicesTests
    {
        /// <summary>
        /// Runs frames until the task completes, then reads its result. The task is already done by
        /// then, so Result does not wait. Tests that expect a failure call RunFramesUntilDone
        /// directly and catch the APIException it raises.
        /// </summary>
        internal static T Run<T>(UniTask<T> task)
        {
            HostScene.RunFramesUntilDone(task);
            return task.AsTask().Result;
        }

        [Fact]
        public void StaffPicksComeWithTheirThumbnails()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);
            var gallery = container.Resolve<IGalleryModelService>();

            var picks = Run(gallery.GetStaffPickedModelsAsync(1, 10));
            // The first pick's thumbnail URL is fetched through the texture web cache.
            var thumbnail = Run(container.Resolve<IWebCache<Texture2D>>().GetOrDownload(picks.Items[0].MainThumbnail.Url));

            // Both name lists are sorted, so the picks may come back in any order.
            Assert.Equal(new[] { "Red Racer", "Green Dragon", "Tiny Robot", "Old Lighthouse" }.OrderBy(n => n), picks.Items.Select(m => m.ModelName).OrderBy(n => n));
            Assert.Equal(4, picks.TotalCount);
            Assert.Equal(4, thumbnail.width);
        }

        [Fact]
        public void APagePastTheEndHasNoModels()
        {
            using var backend = BackendStandIn.Start();
            var gallery = HostScene.LoadFirstScene(out _).Resolve<IGalleryModelService>();

            // With 13 models and 10 per page, page 2 holds models 11 to 13 and page 3 starts past
            // the end. It comes back empty while TotalCount still reports 13.
            var page = Run(gallery.GetModelsAsync(3, 10, GalleryModelSortType.Likes));

            Assert.Empty(page.Items);
            Assert.Equal(13, page.TotalCount);
        }

        [Fact]
        public void SignedOutThereAreNoLikesAndLikingIsRefused()
        {
            using var backend = BackendStandIn.Start();
            var gallery = HostScene.LoadFirstScene(out _).Resolve<IGalleryModelService>();

            // Signed out, the liked list is null rather than empty, and a like request fails with
            // error code 401.
            Assert.Null(Run(gallery.GetMyLikedModelsAsync(1, 10)));
            Assert.Equal(401, Assert.Throws<APIException>(() => HostScene.RunFramesUntilDone(gallery.UpdateLikeAsync(101, true))).ErrorCode);
        }

        [Fact]
        public void ASignedInUserLikesModelsAndSeesOwnUnpublishedOnes()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            var gallery = container.Resolve<IGalleryModelService>();

            // Model 101 joins the models the signed-in user already liked, giving the four ids
            // checked below after sorting.
            HostScene.RunFramesUntilDone(gallery.UpdateLikeAsync(101, true));
            var liked = Run(gallery.GetMyLikedModelsAsync(1, 10));
            // AreLikedAsync answers in the order the ids were asked: true for 101, false for 103.
            var likedStatus = Run(gallery.AreLikedAsync(new List<int> { 101, 103 }));
            // Only unpublished models are requested, sorted by name ascending, so the names come
            // back in alphabetical order.
            var unpublished = Run(gallery.GetMyModelsAsync(1, 10, MyModelsSortType.ModelName, SortOrder.Ascending, MyModelPublishStatus.Unpublished));

            Assert.Equal(new[] { 101, 102, 105, 109 }, liked.Items.Select(m => m.ModelId).OrderBy(i => i));
            Assert.Equal(new[] { true, false }, likedStatus);
            Assert.Equal(new[] { "Corner Cafe", "Fire Truck", "Pumpkin Patch" }, unpublished.Items.Select(m => m.ModelName));
            Assert.All(unpublished.Items, m => Assert.False(m.IsPublished));
        }

        [Fact]
        public void DetailsCountAViewAndTheModelFileDownloads()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out var root);
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            var gallery = container.Resolve<IGalleryModelService>();
            var path = Path.Combine(root, "gallery", "102", "102.io");

            var details = Run(gallery.GetModelDetailsAsync(102));
            // The view is recorded before the list is read again, so the count checked on 102
            // includes it. The download is written under the scene root's gallery folder.
            HostScene.RunFramesUntilDone(gallery.ViewGalleryModelAsync(102));
            HostScene.RunFramesUntilDone(gallery.DownloadModelAsync(102, path));
            var after = Run(gallery.GetModelsAsync(1, 20, GalleryModelSortType.Likes)).Items.Single(m => m.ModelId == 102);

            Assert.Equal(2, details.Images.Count);
            Assert.Equal(new[] { ContentItemType.MarkDownText, ContentItemType.Image }, details.DescriptionContents.Select(c => c.ContentType));
            // The description's first item is markdown text whose anchor tag arrives escaped.
            Assert.Contains("&lt;a href=", details.DescriptionContents[0].HTMLText);
            Assert.Equal(88, after.ViewCount);
            // The downloaded .io file is read as a zip and must hold a model.ldr entry.
            using var zip = ZipFile.Read(path);
            Assert.Contains(zip.Entries, e => e.FileName == "model.ldr");
        }

        [Fact]
        public void ADismissedOnceItemIsNoLongerFeatured()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);
            var featured = container.Resolve<IFeaturedItemService>();

            // default passes no cancellation token.
            var before = Run(featured.GetItemsAsync(default));
            // Dismissing the Survey item drops it from the next fetch, leaving the two titled
            // items.
            container.Resolve<IDismissedFeaturedItemPreferences>().Dismiss("Survey");
            var after = Run(featured.GetItemsAsync(default));

            Assert.Equal(new[] { FeaturedItemMediaType.Image, FeaturedItemMediaType.Image, FeaturedItemMediaType.Video }, before.Select(i => i.MediaType));
            Assert.Equal(new[] { "Welcome", "Tour" }, after.Select(i => i.Title));
        }

        [Fact]
        public void ASetInventoryListsItsPartsAndAnUnknownSetIsRefused()
        {
            using var backend = BackendStandIn.Start();
            var inventories = HostScene.LoadFirstScene(out _).Resolve<IInventoryService>();

            var inventory = Run(inventories.GetInventoryAsync("6000-1", ItemType.Set));

            Assert.Equal(ItemType.Set, inventory.ItemType);
            // The expected total is 2 + 6 + 10 + 1 + 9 + 4 = 32 across all entries, and every
            // entry of the set must be a part.
            Assert.Equal(2 + 6 + 10 + 1 + 9 + 4, inventory.SubItems.Sum(e => e.Item.Quantity));
            Assert.All(inventory.SubItems, e => Assert.Equal(ItemType.Part, e.Item.Item.ItemType));
            // An unknown set number fails with code 404.
            Assert.Equal(404, Assert.Throws<APIException>(() => HostScene.RunFramesUntilDone(inventories.GetInventoryAsync("9999-1", ItemType.Set))).ErrorCode);
        }

        [Fact]
        public void ActivitiesAreCategoriesOfTheirOwn()
        {
            using var backend = BackendStandIn.Start();
            var categories = HostScene.LoadFirstScene(out _).Resolve<IGalleryCategoryService>();

            // The category list fills in asynchronously, so it is awaited before
            // ActivityCategories is read. Single requires exactly one activity category.
            HostScene.RunFramesUntilDone(categories.WaitUntilInitializedAsync());
            var winter = Run(categories.ActivityCategories.Single().GetModelsAsync(1, 10, new GalleryModelQueryParameters()));

            Assert.Equal("Winter Challenge", categories.ActivityCategories.Single().Name);
            Assert.Equal(new[] { "Winter Cabin" }, winter.Results.Select(m => m.ModelName));
        }
    }
}
