/*
 * Tests the wanted-list path, made of three parts: the menu's Add to Wanted List on an opened
 * model, the interactive upload service's retry dialog, and subtracting a brick palette from a
 * model's part-out. Uploads go to BackendStandIn, and the signed-in user's lists are read back
 * from it. The OpenURL handler is captured so the page opened after an upload can be checked.
 * Dialogs are found by polling each frame with a ten-second deadline, and buttons are pressed by
 * sending them click events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Services.WantedLists;
using Studio.DataModel.BackendData;
using Studio.Tests.BFF;
using Studio.Tests.LDraw;
using Studio.UI.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.Convert
{
    /// <summary>
    /// A model parted out, made a wanted list and uploaded for a signed-in user to the stand-in backend.
    /// </summary>
    public class WantedListTests
    {
        [Fact]
        public void AddToWantedListUploadsTheOpenModelWithANoticeOfItsUnknownParts()
        {
            using var backend = BackendStandIn.Start();
            var container = Editor.EditorScene.Load(out _);
            var opened = new List<string>();
            // The URL opener is replaced by a list so opened pages are recorded instead of
            // launched; it is reset to null in finally.
            UnityEngine.Application.OpenURLHandler = opened.Add;
            try
            {
                BffAccessTokenServiceTests.SignIn(container, "testbuilder");
                var studio = container.Resolve<BLStudio>();
                studio.openModelByPath(Data("wanted.ldr"));
                Editor.EditorScene.RunFramesUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoaded);

                // The upload task stays pending while the notice about unknown parts waits for
                // Okay.
                var upload = MenuHandler.Current.HandleAddToWantedList();
                var notice = WaitForOkayButton(container);
                // Nothing may be opened before the notice is dismissed.
                Assert.Empty(opened);
                Click(notice);
                // After Okay, frames run until the upload task completes.
                HostScene.RunFramesUntilDone(upload);

                var uploaded = Assert.Single(backend.WantedLists);
                Assert.Equal(("1001", "Wanted parts"), (uploaded.UserId, uploaded.Name));
                // The model's known parts are grouped by item number and colour, giving two bx4 in
                // colour 5 and one in 7.
                Assert.Equal(new[] { ("bx4", 5, 2), ("bx4", 7, 1) }, uploaded.Items.Select(i => ((string)i["itemNumber"], (int)i["colorId"], (int)i["quantity"])));
                Assert.Equal(new[] { $"http://127.0.0.1:{BackendStandIn.Port}/api/wanted-lists/1" }, opened);
            }
            finally
            {
                UnityEngine.Application.OpenURLHandler = null;
            }
        }

        [Fact]
        public void AFailedUploadOffersARetryAndDecliningCancels()
        {
            using var backend = BackendStandIn.Start();
            var container = LDrawScene.Load(out _);
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            // A list of unknown parts only: the backend refuses a list without items.
            var list = new WantedList { Name = "Nothing known", NumberOfUnknownItems = 3 };

            // Mode Model makes the analytics report read "AddToWantedList: Model failed".
            var upload = container.Resolve<IWantedListUploadService>().UploadInteractivelyAsync(list, AddToWantedListMode.Model);
            var deadline = DateTime.UtcNow.AddSeconds(10);
            TryAgainWindow retry;
            while ((retry = UnityEngine.Object.FindObjectOfType<TryAgainWindow>()) == null)
            {
                Assert.True(DateTime.UtcNow < deadline, "no retry dialog");
                PlayerLoopStandIn.RunFrame();
            }

            // After one more frame, Notify sends OnClick to the Cancel button as the UI camera
            // would.
            PlayerLoopStandIn.RunFrame();
            UICamera.Notify(retry.transform.Find("Panel/Cancel").gameObject, "OnClick", null);

            // Declining the retry ends the upload task with OperationCanceledException or a
            // subtype of it.
            Assert.ThrowsAny<OperationCanceledException>(() => HostScene.RunFramesUntilDone(upload));
            Assert.Empty(backend.WantedLists);
            Assert.Contains("AddToWantedList: Model failed", container.Resolve<StudioAnalyticsService>().Reports);
        }

        [Fact]
        public void SubtractingAPaletteLeavesOnlyThePartsItLacks()
        {
            var container = LDrawScene.Load(out _);
            var file = ExportTests.LoadFile(container, Data("wanted.ldr"));
            var partOut = container.Resolve<IPartOutService>();
            // quantities holds the flattened part counts; the flat list is discarded.
            partOut.FlattenToListAndDictionary(file.ActiveModel, out _, out var quantities);
            // Colours and counting are enabled so AddItem keeps a quantity for each part and
            // colour.
            var palette = container.Resolve<Script.Bucket.BrickPalette_Factory>().Create(container.Resolve<Bucket_Factory>().Create(),
                new Script.Bucket.BrickPaletteInitializationData { PaletteName = "Mine", EnableBrickColors = true, EnableBrickCounting = true });
            // The palette holds one red (4) and five blue (1) box4.dat.
            palette.AddItem(new BucketItem { ModelFileName = "box4.dat", ColorCode = 4, qty = 1 });
            palette.AddItem(new BucketItem { ModelFileName = "box4.dat", ColorCode = 1, qty = 5 });

            var lacking = partOut.SubtractPartsInPalette(quantities, palette);

            // Two red boxes less the palette's one; the palette has enough blue ones; the unknown part stays.
            var list = container.Resolve<IWantedListConverter>().ConvertToWantedList(lacking, "Lacking");
            // The single item left is one bx4 in colour 5, which is where the converter puts the
            // red box.
            Assert.Equal(new[] { ("bx4", 5, 1) }, list.Items.Select(i => (i.ItemNumber, i.ColorId, i.Quantity)));
            // The unknown part is not an item; it is only counted.
            Assert.Equal(1, list.NumberOfUnknownItems);
        }

        private static Button WaitForOkayButton(Zenject.DiContainer container)
        {
            // The notice is a UI Toolkit element under the view root's panel, looked up by the
            // name OkayButton.
            var panel = container.Resolve<IViewRootFactory>().Panel;
            var deadline = DateTime.UtcNow.AddSeconds(10);
            Button button;
            while ((button = panel.Q<Button>("OkayButton")) == null)
            {
                Assert.True(DateTime.UtcNow < deadline, "no notice");
                PlayerLoopStandIn.RunFrame();
            }

            return button;
        }

        private static void Click(VisualElement element)
        {
            // The pooled event is released on dispose; its target is set to the button before it
            // is sent.
            using var evt = ClickEvent.GetPooled();
            evt.target = element;
            element.SendEvent(evt);
        }

        private static string Data(string name, [CallerFilePath] string thisFile = null)
        {
            return Path.Combine(Path.GetDirectoryName(thisFile), "Data", name);
        }
    }
}
