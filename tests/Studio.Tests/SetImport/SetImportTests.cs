using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.Common.Observables;
using Studio.Tests.Editor;
using Studio.UI.Components;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.SetImport
{
    public class SetImportTests
    {
        /// <summary>
        /// The replace dialog's view (its layout is not built yet): rows as the controller makes them, and the user's clicks.
        /// </summary>
        private class ReplaceView : ILEGOSetPartReplaceView, IListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent>
        {
            public readonly List<Row> Rows = new List<Row>();
            public IListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent> Replacements => this;
            public IObservableValue<bool> IsLoading { get; set; } = new ObservableValue<bool>(true);
            public event Action ReplacePartsButtonPressed;
            public event Action Cancelled;
            public event Action Closed;
            public void PressReplace() => ReplacePartsButtonPressed?.Invoke();
            public void HandleStickers(IReadOnlyList<string> stickerPartIDs) { }
            public void DisplayUndeterminedTypePartsNote() { }
            public void Close() => Closed?.Invoke();
            public UniTask AwaitClose() => UniTask.CompletedTask;
            public IReplacementItemViewComponent CreateItem(IReplacementItemViewComponent.InitializationData data = default)
            {
                var row = new Row { Data = data };
                Rows.Add(row);
                return row;
            }
            public void ClearItems() => Rows.Clear();
            public void RemoveItem(IReplacementItemViewComponent item) => Rows.Remove((Row)item);
            public void RemoveRange(int index, int count) => Rows.RemoveRange(index, count);
        }

        private class Row : IReplacementItemViewComponent
        {
            public VisualElement RootElement => null;
            public IReplacementItemViewComponent.InitializationData Data { get; set; }
            public IObservableValue<PartItemData?> SelectedReplacement { get; } = new ObservableValue<PartItemData?>();
        }

        [Fact]
        public void ASetIsImportedAsLoosePartsWithAMissingPartReplacedInTheDialog()
        {
            using var backend = BFF.BackendStandIn.Start();
            var container = EditorScene.Load(out var root);
            var view = new ReplaceView();
            container.BindFactory<ILEGOSetPartReplaceView, ILEGOSetPartReplaceView.Factory>().FromMethod(c => view);
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(Path.Combine(root, "models", "house.ldr"));
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoadedWithPhysicalInfo));
            var lastStep = studio.LoadedFile.ActiveModel.Steps.Last();
            var before = lastStep.SubParts.Count();
            var method = container.Resolve<List<ILEGOSetImportMethod>>().OfType<LEGOSetImportMethodLooseParts>().Single();

            // None of the set's parts has an LDraw number in the test library, so each one is asked about.
            var import = container.Resolve<ILEGOSetImportService>().ImportInteractivelyAsync(new LEGOSetQueryResultItem { SetNumber = "6000-1" }, method);
            EditorScene.RunFramesUntil(() => !view.IsLoading.Value);
            Assert.Equal(6, view.Rows.Count);
            view.Rows.Single(r => r.Data.MissingPart.ID == "3001").SelectedReplacement.Value =
                new PartItemData { ID = "bx4", LDrawFileName = "box4.dat", Description = "Box 4 x 4" };
            view.PressReplace();
            HostScene.RunFramesUntilDone(import);

            Assert.True(import.AsTask().Result);
            EditorScene.RunFramesUntil(() => lastStep.SubParts.Count() > before);
            Assert.Equal(before + 1, lastStep.SubParts.Count());
        }
    }
}
