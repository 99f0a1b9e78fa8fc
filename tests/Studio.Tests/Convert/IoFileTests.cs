/*
 * Opens .io archives built by MakeIo, and .lxfml files from the Data folder, through
 * BLStudio.openModelByPath in EditorScene. It checks parts and part counts, custom parts,
 * instructions, reference images, an archive without a model, and what a save writes. The save
 * tests go through MenuHandler.Current and read the result back, both from the loaded file and
 * from the zip itself.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Studio.Tests.Editor;
using Studio.Tests.HomeScreen;
using Xunit;

namespace Studio.Tests.Convert
{
    /// <summary>
    /// .io (a zip holding model.ldr) and .lxfml files opened through the editor's open path.
    /// </summary>
    public class IoFileTests
    {
        [Fact]
        public void AnIoFileOpensWithItsModelsParts()
        {
            var container = EditorScene.Load(out var root);
            // The .info entry gives total_parts as 2, which matches the two part lines and comes
            // back as PartCount.
            var path = MakeIo(root, ("model.ldr", "0 Tower\n0 Name: tower.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 box4.dat\n"),
                (".info", "{\"version\":\"2.2.0\",\"total_parts\":2}"));

            container.Resolve<BLStudio>().openModelByPath(path);

            var file = container.Resolve<BLStudio>().LoadedFile;
            Assert.Equal(2, file.StudioFileInfo.PartCount);
            var parts = file.ActiveModel.Steps.SelectMany(s => s.SubParts).ToList();
            // The parts come back in file order, with their colour codes 4 and 1.
            Assert.Equal(new[] { ("box4.dat", 4), ("box4.dat", 1) }, parts.Select(p => (p.PartName, p.ColorCode)));
        }

        [Fact]
        public void AnIoFileBringsItsCustomPartsInstructionsAndReferenceImages()
        {
            var container = EditorScene.Load(out var root);
            // The model uses a custom part stored under CustomParts/parts, along with an
            // instruction page and one reference image whose settings are in JSON and whose bytes
            // are stored separately.
            var path = MakeIo(root, ("model.ldr", "0 Tower\n0 Name: tower.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 mypart.dat\n"),
                (".info", "{\"version\":\"2.2.0\",\"total_parts\":1}"),
                ("CustomParts/parts/mypart.dat", "0 My part\n0 Name: mypart.dat\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n"),
                ("model.ins", "<Instruction><Pages><Page /></Pages></Instruction>"),
                ("referenceImages.json", "[{\"ImageName\":\"front.png\",\"Opacity\":0.5}]"),
                ("ReferenceImages/front.png", "png"));

            container.Resolve<BLStudio>().openModelByPath(path);

            var file = container.Resolve<BLStudio>().LoadedFile;
            // IsCustomModelInIO marks the part as coming from the archive and not from the
            // library.
            Assert.True(file.CustomModelDic["mypart.dat"].IsCustomModelInIO);
            Assert.Equal("mypart.dat", file.ActiveModel.Steps.SelectMany(s => s.SubParts).Single().PartName);
            Assert.Single(file.InsData.PageDataList);
            var image = Assert.Single(file.ReferenceImages);
            // Opacity comes from referenceImages.json, while the texture is the raw bytes of
            // ReferenceImages/front.png.
            Assert.Equal((0.5f, "png"), (image.Opacity, System.Text.Encoding.ASCII.GetString(image.TextureData)));
        }

        [Fact]
        public void AnIoFileWithoutAModelLeavesTheOpenFilesAsTheyWere()
        {
            var container = EditorScene.Load(out var root);

            // An archive with only a thumbnail has no model.ldr, so no file is opened and the tab
            // list stays empty.
            container.Resolve<BLStudio>().openModelByPath(MakeIo(root, ("thumbnail.png", "png")));

            Assert.Empty(container.Resolve<TabbarManager>().OpenedLDrawFileList);
        }

        [Fact]
        public void AnLxfmlFileOpensThroughTheLddConverter()
        {
            var container = EditorScene.Load(out _);

            // Data resolves the file in the Data folder beside this source file.
            container.Resolve<BLStudio>().openModelByPath(Data("house.lxfml"));

            var parts = container.Resolve<BLStudio>().LoadedFile.ActiveModel.Steps.SelectMany(s => s.SubParts);
            // Both parts of the LDD file come through the converter, in order.
            Assert.Equal(new[] { "box4.dat", "9999.dat" }, parts.Select(p => p.PartName));
        }

        [Fact]
        public void SavingAnIoKeepsItsImagesAndHiddenPartsAndAReopenedIoSavesAgain()
        {
            var container = EditorScene.Load(out var root);
            // The archive holds a page background at ImageResource/3.png and two reference images,
            // one of them without a Position. It also holds a part count and a custom part that
            // the model does not use.
            var path = MakeIo(root, ("model.ldr", "0 Tower\n0 Name: tower.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 box4.dat\n"),
                ("model.ins", "<Instruction><Pages><Page BgImageId=\"ImageResource/3.png\"><Slot /></Page></Pages></Instruction>"),
                ("ImageResource/3.png", "page"),
                ("referenceImages.json", "[{\"ImageName\":\"front.png\",\"Position\":{\"x\":1,\"y\":2,\"z\":3}},{\"ImageName\":\"side.png\"}]"),
                ("ReferenceImages/front.png", "front"), ("ReferenceImages/side.png", "side"),
                (".info", "{\"version\":\"2.2.0\",\"total_parts\":2}"), ("CustomParts/parts/mypart.dat", "0 My part\n0 Name: mypart.dat\n"));
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(path);
            UnityEngine.PlayerLoopStandIn.RunFrame();
            // The first brick is removed; the remaining one is then selected and hidden, so a
            // single hidden brick is left.
            BLStudioWrapper.Instance.removeBrick(studio.getAllBricks()[0], true);
            container.Resolve<SelectionManager>().addToSelection(studio.getAllBricks());
            MenuHandler.Current.HandleHideOrShow();

            // Saving, reopening and saving again checks that a reopened .io can be saved too.
            MenuHandler.Current.HandleSaveModel();
            studio.openModelByPath(path);
            MenuHandler.Current.HandleSaveModel();

            var file = studio.LoadedFile;
            // The save writes to the same path instead of asking for a new one.
            Assert.Equal(path, file.FilePath);
            Assert.True(Assert.Single(studio.getAllBricks()).IsHided);
            Assert.True(file.CustomModelDic["mypart.dat"].IsCustomModelInIO);
            // side.png had no Position and reads back with y 0; front.png keeps y 2.
            Assert.Equal(new[] { ("front.png", "front", 2f), ("side.png", "side", 0f) },
                file.ReferenceImages.Select(i => (i.ImageName, System.Text.Encoding.ASCII.GetString(i.TextureData), i.Position.y)));
            // The page background is renumbered from 3.png to 1.png on save, and its bytes stay
            // the same.
            Assert.Equal("ImageResource/1.png", file.InsData.PageDataList[0].PageBgImageId);
            Assert.Equal("page", System.Text.Encoding.ASCII.GetString(file.InsData.PageDataList[0].PageBgImageData));
            using var zip = ZipFile.OpenRead(path);
            // The model.ins inside the saved zip refers to the renumbered image name.
            Assert.Contains("BgImageId=\"ImageResource/1.png\"", new StreamReader(zip.GetEntry("model.ins").Open()).ReadToEnd());
        }

        [Fact]
        public void SavingAnOpenedLddFileAsksWhereAndLeavesItAsItWasAndTheIoHoldsItsPartCount()
        {
            var container = EditorScene.Load(out var root);
            var lxfml = Path.Combine(root, "models", "house.lxfml");
            // The test works on a copy, so the Data file stays untouched and can be compared
            // afterwards.
            File.Copy(Data("house.lxfml"), lxfml, true);
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(lxfml);
            // Saving waits until the converted model is fully loaded.
            EditorScene.RunFramesUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoaded);
            var saved = Path.Combine(root, "models", "house.io");
            // Queues the path the save dialog will answer with, because an LDD file is saved as a
            // new .io.
            SFB.StandaloneFileBrowser.Enqueue(saved);

            MenuHandler.Current.HandleSaveModel();

            // The original .lxfml is left byte for byte as it was.
            Assert.Equal(File.ReadAllText(Data("house.lxfml")), File.ReadAllText(lxfml));
            Assert.Equal(saved, studio.LoadedFile.FilePath);
            using (var zip = ZipFile.OpenRead(saved))
            {
                // The .info entry is written with a null version and the part count of 2.
                Assert.Equal("{\"version\":null,\"total_parts\":2}", new StreamReader(zip.GetEntry(".info").Open()).ReadToEnd());
            }
            // Opened again, it is the newest recent file, whose tile shows that count.
            studio.openModelByPath(saved);
            var (view, controller, _) = HomeScreenHomeAndDetailsTabsTests.HomeTab(container);
            controller.Activate();
            // Frames run until the first recent-file tile shows a part count of 2.
            EditorScene.RunFramesUntil(() => view.RecentFileItems.Items[0].Data.PartCount == 2);
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so Data points to the
        /// folder beside it whatever the working directory is.
        /// </summary>
        private static string Data(string name, [CallerFilePath] string thisFile = null)
        {
            return Path.Combine(Path.GetDirectoryName(thisFile), "Data", name);
        }

        /// <summary>
        /// Always writes models/tower.io under the root and deletes any earlier copy, because
        /// ZipArchiveMode.Create cannot open a file that already exists. Each entry is written as
        /// text.
        /// </summary>
        private static string MakeIo(string root, params (string Name, string Text)[] entries)
        {
            var path = Path.Combine(root, "models", "tower.io");
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var (name, text) in entries)
                {
                    // The writer is disposed before the next entry is created, because a zip in
                    // Create mode can have only one entry open at a time.
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write(text);
                }
            }
            return path;
        }
    }
}
