using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Studio.Tests.Editor;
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
            var path = MakeIo(root, ("model.ldr", "0 Tower\n0 Name: tower.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 box4.dat\n"),
                (".info", "{\"version\":\"2.2.0\",\"total_parts\":2}"));

            container.Resolve<BLStudio>().openModelByPath(path);

            var file = container.Resolve<BLStudio>().LoadedFile;
            Assert.Equal(2, file.StudioFileInfo.PartCount);
            var parts = file.ActiveModel.Steps.SelectMany(s => s.SubParts).ToList();
            Assert.Equal(new[] { ("box4.dat", 4), ("box4.dat", 1) }, parts.Select(p => (p.PartName, p.ColorCode)));
        }

        [Fact]
        public void AnIoFileBringsItsCustomPartsInstructionsAndReferenceImages()
        {
            var container = EditorScene.Load(out var root);
            var path = MakeIo(root, ("model.ldr", "0 Tower\n0 Name: tower.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 mypart.dat\n"),
                (".info", "{\"version\":\"2.2.0\",\"total_parts\":1}"),
                ("CustomParts/parts/mypart.dat", "0 My part\n0 Name: mypart.dat\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n"),
                ("model.ins", "<Instruction><Pages><Page /></Pages></Instruction>"),
                ("referenceImages.json", "[{\"ImageName\":\"front.png\",\"Opacity\":0.5}]"),
                ("ReferenceImages/front.png", "png"));

            container.Resolve<BLStudio>().openModelByPath(path);

            var file = container.Resolve<BLStudio>().LoadedFile;
            Assert.True(file.CustomModelDic["mypart.dat"].IsCustomModelInIO);
            Assert.Equal("mypart.dat", file.ActiveModel.Steps.SelectMany(s => s.SubParts).Single().PartName);
            Assert.Single(file.InsData.PageDataList);
            var image = Assert.Single(file.ReferenceImages);
            Assert.Equal((0.5f, "png"), (image.Opacity, System.Text.Encoding.ASCII.GetString(image.TextureData)));
        }

        [Fact]
        public void AnIoFileWithoutAModelLeavesTheOpenFilesAsTheyWere()
        {
            var container = EditorScene.Load(out var root);

            container.Resolve<BLStudio>().openModelByPath(MakeIo(root, ("thumbnail.png", "png")));

            Assert.Empty(container.Resolve<TabbarManager>().OpenedLDrawFileList);
        }

        [Fact]
        public void AnLxfmlFileOpensThroughTheLddConverter()
        {
            var container = EditorScene.Load(out _);

            container.Resolve<BLStudio>().openModelByPath(Data("house.lxfml"));

            var parts = container.Resolve<BLStudio>().LoadedFile.ActiveModel.Steps.SelectMany(s => s.SubParts);
            Assert.Equal(new[] { "box4.dat", "9999.dat" }, parts.Select(p => p.PartName));
        }

        private static string Data(string name, [CallerFilePath] string thisFile = null)
        {
            return Path.Combine(Path.GetDirectoryName(thisFile), "Data", name);
        }

        private static string MakeIo(string root, params (string Name, string Text)[] entries)
        {
            var path = Path.Combine(root, "models", "tower.io");
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var (name, text) in entries)
                {
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write(text);
                }
            }
            return path;
        }
    }
}
