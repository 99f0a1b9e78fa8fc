/*
 * Covers two services that read LDraw models. OutdatedLDrawPartsUpdateService finds parts saved
 * under an older name through the part definition table and renames them. LDrawModelHeaderService
 * reads a model's file name, description and author. The first test writes its own table, library
 * entry and model into the palette scene's folder before loading.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Services.Mapping;
using Script.Supports;
using Studio.Tests.Palettes;
using Xunit;

namespace Studio.Tests.Tracking
{
    /// <summary>
    /// The outdated-parts update and the header reader, on the test LDraw library.
    /// </summary>
    public class ModelPartsTests
    {
        [Fact]
        public void APartSavedUnderAnOldNameIsFoundAndRenamedToTheCurrentOne()
        {
            var container = PaletteScene.Load(out var root, r =>
            {
                // Row 1004 gives box4old.dat the same base item 1001 as box4.dat, which is how the
                // old name is matched to the current one.
                PaletteScene.Write(r, "app/data/StudioPartDefinition.txt",
                    "StudioItemNo\tBaseStudioItemNo\tLDrawItemNo\tBLItemNo\tDescription\n1001\t1001\tbox4.dat\tbx4\tBox 4 x 4\n1004\t1001\tbox4old.dat\tbx4\tBox 4 x 4\n");
                File.Copy(Path.Combine(r, "app/ldraw/parts/box4.dat"), Path.Combine(r, "app/ldraw/parts/box4old.dat"));
                // The copy is added to the cached library list, so the library can find the old
                // file while the model loads.
                File.AppendAllText(Path.Combine(r, "app/ldraw/cachedLibraryPath_2.txt"), "box4old.dat\tparts/box4old.dat\tParts\n");
                PaletteScene.Write(r, "models/old.mpd", "0 FILE old.ldr\n0 Old\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 box4old.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 box4.dat\n0 NOFILE\n");
            });
            var file = new LDrawFile(Path.Combine(root, "models", "old.mpd"));
            // The model loads over frames, so the service is asked only once it is fully loaded.
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => file.ActiveModel.IsFullyLoaded));
            var service = container.Instantiate<OutdatedLDrawPartsUpdateService>();

            Assert.True(service.ContainsOutdatedParts(file, out var renames));
            Assert.Equal(new Dictionary<string, string> { ["box4old.dat"] = "box4.dat" }, renames);
            service.ReplaceOutdatedParts(file, renames);
            var parts = file.ActiveModel.Steps.SelectMany(s => s.SubPrimitives).Cast<LDrawPart>().ToList();
            Assert.Equal(new[] { "box4.dat", "box4.dat" }, parts.Select(p => p.PartName));
            // After renaming, the part also points at the library's model for the new name, not
            // only at a new name string.
            Assert.Same(container.Resolve<ModelLibrary>().GetModelForFileName("box4.dat"), parts[0].Model);
        }

        [Fact]
        public void TheHeaderReaderGivesTheModelsNameDescriptionAndAuthor()
        {
            var path = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName() + ".ldr");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "0 FILE house.ldr\n0 Test house\n0 Name: house.ldr\n0 Author: Studio tests\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 box4.dat\n0 NOFILE\n");

            var service = HostScene.LoadFirstScene(out _).Instantiate<LDrawModelHeaderService>();
            Studio.DataModel.LDraw.LDrawModelHeader header = null;
            // A local async function stores the result, so the frame runner can wait on a plain
            // UniTask.
            async UniTask Read() => header = await service.ReadModelHeaderAsync(path);
            HostScene.RunFramesUntilDone(Read());

            Assert.Equal(("house.ldr", "Test house", "Studio tests"), (header.FileName, header.Description, header.Author));
        }
    }
}
