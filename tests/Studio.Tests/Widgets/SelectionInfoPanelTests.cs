/*
 * Checks the info panels shown for a selection: a flexible element, several sub-models counted by
 * their parts, several bricks, several sub-model instances and one assembly. Each test fills the
 * shared SelectionManager and builds the child widgets the view looks up by name or field. It then
 * calls changeInfo, reads the labels, and clears the selection because later tests share
 * SelectionManager.Instance. Views that need Init start on an inactive GameObject that is
 * activated only after their fields are set.
 */
using System.IO;
using System.Linq;
using Studio.Application.Services;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class SelectionInfoPanelTests
    {
        [Fact]
        public void FlexibleElementPanelNamesThePartWhenBendingStarts()
        {
            HostScene.LoadFirstScene(out _);
            // A part with only a model name and a description, enough for the label text.
            var part = new LDrawPart();
            part.Model = new LDrawModel { ModelName = "73590c01.dat", Description = "Hose Flexible 8.5L" };
            SelectionManager.Instance.clearSelection();
            SelectionManager.Instance.addToSelection(new[] { part });
            var panel = new GameObject("FlexibleElementSelectionView");
            var label = new GameObject("BrickInfo");
            label.transform.SetParent(panel.transform);
            var text = label.AddComponent<UILabel>();
            panel.AddComponent<BrickInfo_FlexibleElementSelectionView>();

            // The label is written as soon as bending starts; no frame is run.
            FlexibleBrickManager.Instance.ActivateFlexibleBrick(part);
            Assert.Equal("Flexing 73590c01.dat: Hose Flexible 8.5L", text.text);
            // Stopped so the flexible brick does not carry over into other tests.
            FlexibleBrickManager.Instance.DeactivateFlexibleBrick();
            SelectionManager.Instance.clearSelection();
        }

        [Fact]
        public void SubModelsPanelCountsThePartsInsideTheSelectedSubModels()
        {
            var container = Studio.Tests.LDraw.LDrawScene.Load(out var root);
            container.Resolve<ModelLibrary>();
            var file = new LDrawFile(Path.Combine(root, "models", "castle.mpd"));
            Studio.Tests.LDraw.ModelFileTests.WaitUntil(() => file.ActiveModel.IsFullyLoaded);
            // The first two parts of the model's single step, both instances of tower.ldr.
            var towers = file.ActiveModel.Steps.Single().SubPrimitives.Cast<LDrawPart>().Take(2).ToList();
            SelectionManager.Instance.clearSelection();
            SelectionManager.Instance.addToSelection(towers);
            var panel = new GameObject("MultipleSubModelSelectionView");
            foreach (var name in new[] { "BricksInfo", "BrickCount" })
            {
                // The view finds these children by name.
                new GameObject(name).AddComponent<UILabel>().transform.SetParent(panel.transform);
            }
            new GameObject("CreateIntoSubmodel").AddComponent<UIButton>().transform.SetParent(panel.transform);
            new GameObject("Scrollbar").transform.SetParent(panel.transform);
            var scrollView = new GameObject("ScrollView").AddComponent<UIPanel>();
            // A 30-high scroll view, too short for the two items, so the scrollbar is expected to
            // show.
            scrollView.height = 30f;
            scrollView.transform.SetParent(panel.transform);
            new GameObject("flowLayout").AddComponent<UIFlow>().transform.SetParent(scrollView.transform);
            var view = panel.AddComponent<BrickInfo_MultipleSubModelSelectionView>();

            view.changeInfo();

            // Two towers of two parts each give 4.
            Assert.Equal("4 Bricks Selected", panel.transform.Find("BricksInfo").GetComponent<UILabel>().text);
            Assert.Equal("+ 0 bricks.", panel.transform.Find("BrickCount").GetComponent<UILabel>().text);
            var items = panel.GetComponentsInChildren<UIWidget>().Where(w => w.name.StartsWith("ModelInfoItem")).ToList();
            Assert.Equal(2, items.Count);
            Assert.All(items, i => Assert.Equal("tower.ldr (2)", i.transform.Find("LabelForSubmodelName").GetComponent<UILabel>().text));
            Assert.True(panel.transform.Find("Scrollbar").gameObject.activeSelf);
            SelectionManager.Instance.clearSelection();
        }

        // The file's parts, fully loaded, selected as the given indices; the panel's widgets are made by the caller.
        private static BLStudio OpenAndSelect(string model, out Zenject.DiContainer container, params int[] indices)
        {
            container = EditorScene.Open(model, out var studio);
            // Waits until the parts are fully loaded with physical info, so their sizes and
            // connection points exist.
            EditorScene.RunFramesUntil(() => studio.LoadedFile.ActiveModel.IsFullyLoadedWithPhysicalInfo);
            var parts = studio.getAllBricks();
            SelectionManager.Instance.clearSelection();
            // The indices refer to the order given by getAllBricks.
            SelectionManager.Instance.addToSelection(indices.Select(i => parts[i]));
            return studio;
        }

        /// <summary>
        /// Creates a child widget of the given type under the panel and returns it.
        /// </summary>
        private static T Widget<T>(GameObject panel, string name) where T : Component
        {
            var widget = new GameObject(name).AddComponent<T>();
            widget.transform.SetParent(panel.transform);
            return widget;
        }

        [Fact]
        public void SeveralBricksPanelCountsThePartsAndGivesTheSizeOfTheirBox()
        {
            OpenAndSelect("house.ldr", out var container, 0, 1);
            var panel = new GameObject("MultipleBricksSelection");
            // Kept inactive so the view's startup code runs only once the fields below are set.
            panel.SetActive(false);
            var view = panel.AddComponent<BrickInfo_MultipleBricksSelection>();
            view.labelBricksInfo = Widget<UILabel>(panel, "BricksInfo");
            view.btnCreateIntoSubmodel = Widget<UIButton>(panel, "CreateIntoSubmodel");
            view.btnMirroredCopy = Widget<UIButton>(panel, "MirroredCopy");
            view.btnReplaceAll = Widget<UIButton>(panel, "ReplaceAll");
            var merge = Widget<UIButton>(panel, "Merge");
            // Sets the private field by name; renaming _mergeButton breaks this line at run time.
            typeof(BrickInfo_MultipleBricksSelection).GetField("_mergeButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(view, merge);
            // No file of the first commit implements ISubmodelService, which only the merge button uses.
            view.Init(container.Resolve<IColorLibrary>(), null, container.Resolve<global::Preferences>());
            // Activation runs the view's startup with every widget in place.
            panel.SetActive(true);

            view.changeInfo();

            // Two 20 x 20 boxes, the second 40 to the right and 10 back: 60 x 30 in all.
            // The height depends on the level of detail the library loaded the part at, so only width and depth are checked.
            Assert.StartsWith("2 Parts selected    Size: 3 x 1.5 x ", view.labelBricksInfo.text);
            // Expected hidden for this selection.
            Assert.False(merge.gameObject.activeSelf);
            SelectionManager.Instance.clearSelection();
        }

        [Fact]
        public void SeveralSubModelsPanelCountsThemAndOffersNoLinkForInstancesOfOneModel()
        {
            OpenAndSelect("castle.mpd", out _, 0, 1);
            var panel = new GameObject("MultipleSubmodelsSelection");
            panel.SetActive(false);
            var view = panel.AddComponent<BrickInfo_MultipleSubmodelsSelection>();
            view.labelBricksInfo = Widget<UILabel>(panel, "BricksInfo");
            view.btnCreateIntoSubmodel = Widget<UIButton>(panel, "CreateIntoSubmodel");
            view.btnReleaseSubmodels = Widget<UIButton>(panel, "ReleaseSubmodels");
            view.btnLinkSubmodels = Widget<UIButton>(panel, "LinkSubmodels");
            view.btnMirroredCopy = Widget<UIButton>(panel, "MirroredCopy");
            panel.SetActive(true);

            view.changeInfo();

            // A sub-model's box is kept from when it was first asked for, which may be before its parts were loaded.
            Assert.StartsWith("2 Submodels selected    Size: ", view.labelBricksInfo.text);
            // Both selected sub-models are instances of one model, so the link button is disabled.
            Assert.False(view.btnLinkSubmodels.enabled);
            SelectionManager.Instance.clearSelection();
        }

        [Fact]
        public void AssemblyPanelNamesTheSelectedPartAndGivesItsSize()
        {
            OpenAndSelect("house.ldr", out var container, 2);
            var panel = new GameObject("AssemblySelectionView");
            panel.SetActive(false);
            var view = panel.AddComponent<BrickInfo_AssemblySelectionView>();
            view.labelPartNo = Widget<UILabel>(panel, "PartNo");
            view.labelPartNo.gameObject.AddComponent<UIEventListener>();
            view.labelBrickInfo = Widget<UILabel>(panel, "BrickInfo");
            view.btnPartsOutSubmodel = Widget<UIButton>(panel, "PartsOutSubmodel");
            view.buttonSearchAlternatives = Widget<UIButton>(panel, "SearchAlternatives");
            view.buttonSearchCompatibles = Widget<UIButton>(panel, "SearchCompatibles");
            view.btnMirroredCopy = Widget<UIButton>(panel, "MirroredCopy");
            // Init must come before activation, as for the other views.
            view.Init(container.Resolve<IColorLibrary>());
            panel.SetActive(true);

            view.changeInfo();

            // The parts catalogue names box4.dat "bx4"; no price is known for it.
            Assert.Equal("bx4", view.labelPartNo.text);
            // At 20 units per label unit, the 20-unit box reads as 1 x 1.
            Assert.StartsWith("Box 4 x 4    Size: 1 x 1 x ", view.labelBrickInfo.text);
            SelectionManager.Instance.clearSelection();
        }
    }
}
