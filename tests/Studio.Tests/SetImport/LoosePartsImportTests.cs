/*
 * Tests the loose-parts set import against house.ldr in the build-mode scene. OpenHouse waits
 * until the active model is fully loaded and keeps its last step, where imported parts are
 * counted. It also picks the loose-parts method from the container's import list. The first test
 * checks that parts are added once per unit of quantity, with their colour and upright, and that
 * parts without an LDraw number are returned. The second cancels from a progress report and checks
 * that parts placed so far are removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport;
using Studio.Tests.Editor;
using Xunit;

namespace Studio.Tests.SetImport
{
    public class LoosePartsImportTests
    {
        /// <summary>
        /// The loose-parts import method of the build-mode scene, with house.ldr open and loaded.
        /// </summary>
        private static LEGOSetImportMethodLooseParts OpenHouse(out LDrawStep lastStep)
        {
            var container = EditorScene.Open("house.ldr", out var studio);
            // Parts are counted on the last step, so loading must finish before anything is
            // counted.
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoadedWithPhysicalInfo));
            lastStep = studio.LoadedFile.ActiveModel.Steps.Last();
            return container.Resolve<List<ILEGOSetImportMethod>>().OfType<LEGOSetImportMethodLooseParts>().Single();
        }

        [Fact]
        public void ASetsPartsAreAddedToTheOpenModelAndThoseWithoutAnLDrawNumberAreReported()
        {
            using var backend = BFF.BackendStandIn.Start();
            var method = OpenHouse(out var lastStep);
            // The count before the import lets the checks look only at the parts the import adds.
            var before = lastStep.SubParts.Count();
            var parts = new List<LEGOSetPartInfo>
            {
                new LEGOSetPartInfo { BLItemNumber = "bx4", LDrawItemNumber = "box4.dat", LDrawColorID = 4, Quantity = 2 },
                new LEGOSetPartInfo { BLItemNumber = "unknown", Quantity = 1 }
            };

            var import = method.ImportSetAsync(default, parts, null, CancellationToken.None);
            HostScene.RunFramesUntilDone(import);

            // The part without an LDraw number is the only one returned. Quantity 2 of box4.dat
            // adds two parts in colour 4.
            Assert.Equal("unknown", Assert.Single(import.AsTask().Result).BLItemNumber);
            Assert.Equal(before + 2, lastStep.SubParts.Count());
            Assert.All(lastStep.SubParts.Skip(before), p => Assert.Equal(4, p.ColorCode));
            // Placed upright: a part made from its name starts from the unit transform, not an empty matrix.
            Assert.All(lastStep.SubParts.Skip(before).Cast<LDrawPart>(), p => Assert.Equal(UnityEngine.Vector3.up, (UnityEngine.Vector3)p.TransformMatrix.GetColumn(1)));
        }

        /// <summary>
        /// Hands each progress report straight to the test, on the placing thread.
        /// </summary>
        private class OnReport : System.IProgress<Studio.DataModel.Info.BasicProgressData>
        {
            public System.Action Action;

            /// <summary>
            /// Report calls Action directly, so the test sees the part count at the moment of each
            /// report.
            /// </summary>
            public void Report(Studio.DataModel.Info.BasicProgressData value) => Action();
        }

        [Fact]
        public void CancellingWhilePartsArePlacedRemovesThosePlacedSoFar()
        {
            using var backend = BFF.BackendStandIn.Start();
            var method = OpenHouse(out var lastStep);
            var before = lastStep.SubParts.Count();
            var parts = new List<LEGOSetPartInfo>
            {
                new LEGOSetPartInfo { BLItemNumber = "bx4", LDrawItemNumber = "box4.dat", LDrawColorID = 4, Quantity = 1 },
                new LEGOSetPartInfo { BLItemNumber = "bx4", LDrawItemNumber = "box4.dat", LDrawColorID = 1, Quantity = 1 }
            };
            // The import is cancelled from inside the progress callback through this source.
            using var cancel = new CancellationTokenSource();
            var placed = new List<int>();
            // The first report comes before any part is placed, the second after the first one.
            var progress = new OnReport { Action = () => { placed.Add(lastStep.SubParts.Count() - before); if (placed.Count == 2) cancel.Cancel(); } };

            var import = method.ImportSetAsync(default, parts, null, cancel.Token, progress);
            HostScene.RunFramesUntilDone(import);

            // Cancelling after one part was placed returns an empty list and removes that part,
            // leaving the step as it was.
            Assert.Equal(new[] { 0, 1 }, placed);
            Assert.Empty(import.AsTask().Result);
            Assert.Equal(before, lastStep.SubParts.Count());
        }
    }
}
