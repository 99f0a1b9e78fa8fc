/*
 * Tests the LDD and LXFML converters resolved from the LDraw scene's container, in three
 * directions. An LXFML text file becomes LDraw line text. A zipped LXF with an outline file
 * becomes an LDraw file with sub-models. That file is then written back as LXFML and read again to
 * check the round trip. Each test starts a fresh container with LDrawScene.Load. The write test
 * reuses the archive MakeLxf builds in the scene's root and converts only after the active model
 * finishes loading.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using LDDToLDrawConvert;
using PartnerTool.LxfmlSupport;
using Studio.Tests.LDraw;
using Xunit;

namespace Studio.Tests.Convert
{
    /// <summary>
    /// LDD and LXFML files opened as LDraw models, and LDraw written as LXFML, through the converters the
    /// start binds, with the host's mapping data (LDD design 4444 is box4.dat; 9999 maps to nothing).
    /// </summary>
    public class LxfmlTests
    {
        [Fact]
        public void AnLddFileOpensAsLDrawLinesAndAnUnmappedDesignKeepsItsOwnNumber()
        {
            // The root is discarded because the input is read from the Data folder beside this
            // source file, not from the scene.
            var container = LDrawScene.Load(out _);

            var text = container.Resolve<ILDDToLDrawConverter>().ConvertLxfToLdr(Data("house.lxfml"), CancellationToken.None);

            // Only lines starting "1 " are part references. Splitting on CRLF expects the
            // converter to end lines that way; otherwise all the text stays one element and the
            // count of 2 fails.
            var lines = text.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Where(l => l.StartsWith("1 ")).ToList();
            Assert.Equal(2, lines.Count);
            // LDD units are 25 LDraw units, with Y and Z turned over; material 21 is LDraw red (4).
            Assert.StartsWith("1 4 20.000000 -24.000000 ", lines[0]);
            // The mapped design takes its LDraw file name, while 9999, which the mapping lacks,
            // keeps its number as 9999.dat.
            Assert.EndsWith(" box4.dat", lines[0]);
            Assert.EndsWith(" 9999.dat", lines[1]);
        }

        [Fact]
        public void AnLddFileOpensAsLDrawLinesWithDecimalPointsUnderADecimalCommaLocale()
        {
            var container = LDrawScene.Load(out _);
            // The current culture is swapped for one with a decimal comma so that a culture-bound
            // format would show as "20,000000" and fail the prefix check.
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                var text = container.Resolve<ILDDToLDrawConverter>().ConvertLxfToLdr(Data("house.lxfml"), CancellationToken.None);

                Assert.StartsWith("1 4 20.000000 -24.000000 ", text.Split("\r\n").First(l => l.StartsWith("1 ")));
            }
            finally
            {
                // Restored in finally so a failed assert cannot leave the thread running under
                // de-DE for later tests.
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void AnLxfOpensWithItsOutlineGroupsAsSubModelsOfTheFile()
        {
            var container = LDrawScene.Load(out var root);

            // MakeLxf writes house.lxf into the scene's root and returns its path.
            var file = container.Resolve<ILxfmlConverter>().Convert(MakeLxf(root));

            // The top model is named "Imported", not after the archive.
            Assert.Equal("Imported", file.ActiveModel.FileName);
            // The unmapped brick is left out; the outline names one brick that does not exist.
            var group = Assert.IsType<LDrawPart>(Assert.Single(file.ActiveModel.Steps.Single().SubPrimitives));
            // The group's model must be registered among the file's sub-models, not left detached.
            Assert.Contains(group.Model, file.SubModels);
            Assert.Equal("Roof", group.Model.FileName);
            var box = Assert.IsType<LDrawPart>(Assert.Single(group.Model.Steps.Single().SubPrimitives));
            Assert.Equal(("box4.dat", 4), (box.PartName, box.ColorCode));
            // m03 and m13 are the translation column, so 20 and -24 match the x and y on the LDraw
            // line in the first test, compared to 3 decimal places.
            Assert.Equal(20f, box.TransformMatrix.m03, 3);
            Assert.Equal(-24f, box.TransformMatrix.m13, 3);
        }

        [Fact]
        public void AModelWritesAsLxfmlWithItsGroupsAsTheOutline()
        {
            var container = LDrawScene.Load(out var root);
            var file = container.Resolve<ILxfmlConverter>().Convert(MakeLxf(root));
            // WaitUntil polls for up to ten seconds, so the conversion sees the model only after
            // its parts report loaded.
            WaitUntil(() => file.ActiveModel.IsFullyLoaded);

            var document = container.Resolve<LEGOModelImporter.ILDrawConverter>().ConvertLDrawToLXFML(file, "house");

            // Reading the written document back shows the mapping reversed: box4.dat becomes
            // design 4444, and LDraw colour 4 becomes material 21.
            Assert.True(PartnerTools.LxfmlReader.Runtime.LxfmlReader.TryRead(document, out var lxfml));
            var brick = Assert.Single(lxfml.Bricks);
            Assert.Equal("4444", brick.DesignId);
            Assert.Equal(21, brick.Parts.Single().Materials.Single().ColorId);
            var roof = Assert.Single(lxfml.ModelOutlinerRootGroups);
            Assert.Equal("Roof", roof.Name);
            // Same, not Equal: the outline group holds the very brick object from the brick list.
            Assert.Same(brick, Assert.Single(roof.Bricks));
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Polls every 10 ms and fails with "timed out" after ten seconds instead of hanging
            // the run.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                Thread.Sleep(10);
            }
        }

        private static string MakeLxf(string root)
        {
            var path = Path.Combine(root, "house.lxf");
            using var zip = new Ionic.Zip.ZipFile();
            // An empty directory in the archive puts both files at its root rather than under
            // their Data-folder path.
            zip.AddFile(Data("IMAGE100.LXFML"), "");
            zip.AddFile(Data("modelOutliner.json"), "");
            zip.Save(path);
            return path;
        }

        private static string Data(string name, [CallerFilePath] string thisFile = null)
        {
            // CallerFilePath fills in this source file's compile-time path, so data is found
            // beside the source regardless of the working directory.
            return Path.Combine(Path.GetDirectoryName(thisFile), "Data", name);
        }
    }
}
