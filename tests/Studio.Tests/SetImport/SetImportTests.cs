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
            // 3003 is in the test library, so only the other five parts are asked about.
            Assert.Equal(5, rows.Count);
            var row3001 = rows.Single(r => r.Q<Label>("MissingPartID").text.Contains("3001"));
            // The backend's similar part, 3003, is offered first; the dropdown also offers the library's custom part, which replaces it.
            Assert.Contains("3003", row3001.Q<Label>("ReplacementPartID").text);
            StartupScene.Click(row3001.Q("ReplacementPartContainer"));
            StartupScene.Click(panel.Q("CustomDropdownContainer").Q("CustomPartsList").Q("PartItem"));
            StartupScene.Click(panel.Q<Button>("ReplaceButton"));
            HostScene.RunFramesUntilDone(import);

            Assert.True(import.AsTask().Result);
            // The set's nine 3003 and the custom part for 3001.
            EditorScene.RunFramesUntil(() => lastStep.SubParts.Count() >= before + 10);
            Assert.Equal(before + 10, lastStep.SubParts.Count());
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

            // Only 3003 of the set's parts has an LDraw number in the test library; each other one is asked about.
            var import = container.Resolve<ILEGOSetImportService>().ImportInteractivelyAsync(new LEGOSetQueryResultItem { SetNumber = "6000-1" }, method);
            var dialog = panel;
            EditorScene.RunFramesUntil(() => dialog.Q<Button>("ReplaceButton")?.enabledSelf == true);
            return import;
        }
    }
}
