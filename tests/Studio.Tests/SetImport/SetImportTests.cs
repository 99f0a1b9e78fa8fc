using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport;
using Script.Services.LEGOSetImport.Categories;
using Studio.Tests.Editor;
using Studio.Tests.Startup;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.SetImport
{
    public class SetImportTests
    {
        [Fact]
        public void ASetIsImportedAsLoosePartsWithAMissingPartReplacedInTheDialog()
        {
            using var backend = BFF.BackendStandIn.Start();
            var import = StartImport(out var panel, out var lastStep, out var before);
            var rows = panel.Query<VisualElement>("ReplacementItem").ToList();
            Assert.Equal(6, rows.Count);
            // 3001's row has no suggestion in the test library; its dropdown offers the library's custom part, which replaces it.
            StartupScene.Click(rows.Single(r => r.Q<Label>("MissingPartID").text.Contains("3001")).Q("ReplacementPartContainer"));
            StartupScene.Click(panel.Q("CustomDropdownContainer").Q("CustomPartsList").Q("PartItem"));
            StartupScene.Click(panel.Q<Button>("ReplaceButton"));
            HostScene.RunFramesUntilDone(import);

            Assert.True(import.AsTask().Result);
            EditorScene.RunFramesUntil(() => lastStep.SubParts.Count() > before);
            Assert.Equal(before + 1, lastStep.SubParts.Count());
        }

        [Fact]
        public void CancellingTheReplacementDialogClosesItAndImportsNothing()
        {
            using var backend = BFF.BackendStandIn.Start();
            var import = StartImport(out var panel, out var lastStep, out var before);
            StartupScene.Click(panel.Q<Button>("CancelButton"));
            HostScene.RunFramesUntilDone(import);

            Assert.False(import.AsTask().Result);
            Assert.Null(panel.Q<Button>("ReplaceButton"));
            Assert.Equal(before, lastStep.SubParts.Count());
        }

        /// <summary>
        /// Opens the house model and imports set 6000-1 as loose parts until the replacement dialog has its rows.
        /// </summary>
        private static UniTask<bool> StartImport(out VisualElement panel, out LDrawStep lastStep, out int before)
        {
            var container = EditorScene.Load(out var root);
            panel = ((ViewRootFactory)container.Resolve<IViewRootFactory>()).Panel;
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoadedWithPhysicalInfo));
            lastStep = studio.LoadedFile.ActiveModel.Steps.Last();
            before = lastStep.SubParts.Count();
            var method = container.Resolve<List<ILEGOSetImportMethod>>().OfType<LEGOSetImportMethodLooseParts>().Single();

            // None of the set's parts has an LDraw number in the test library, so each one is asked about.
            var import = container.Resolve<ILEGOSetImportService>().ImportInteractivelyAsync(new LEGOSetQueryResultItem { SetNumber = "6000-1" }, method);
            var dialog = panel;
            EditorScene.RunFramesUntil(() => dialog.Q<Button>("ReplaceButton")?.enabledSelf == true);
            return import;
        }
    }
}
