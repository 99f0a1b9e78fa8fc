using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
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
            var part = new LDrawPart();
            part.Model = new LDrawModel { ModelName = "73590c01.dat", Description = "Hose Flexible 8.5L" };
            SelectionManager.Instance.clearSelection();
            SelectionManager.Instance.addToSelection(new[] { part });
            var panel = new GameObject("FlexibleElementSelectionView");
            var label = new GameObject("BrickInfo");
            label.transform.SetParent(panel.transform);
            var text = label.AddComponent<UILabel>();
            panel.AddComponent<BrickInfo_FlexibleElementSelectionView>();

            FlexibleBrickManager.Instance.ActivateFlexibleBrick(part);
            Assert.Equal("Flexing 73590c01.dat: Hose Flexible 8.5L", text.text);
            FlexibleBrickManager.Instance.DeactivateFlexibleBrick();
            SelectionManager.Instance.clearSelection();
        }

        [Fact]
        public void SubModelsPanelCountsThePartsInsideTheSelectedSubModels()
        {
            var container = Studio.Tests.LDraw.LDrawScene.Load(out var root);
            container.Resolve<ModelLibrary>();
            var file = new LDrawFile(Path.Combine(root, "models", "castle.mpd"));
            var watch = Stopwatch.StartNew();
            while (!file.ActiveModel.IsFullyLoaded)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(10);
            }
            var towers = file.ActiveModel.Steps.Single().SubPrimitives.Cast<LDrawPart>().Take(2).ToList();
            SelectionManager.Instance.clearSelection();
            SelectionManager.Instance.addToSelection(towers);
            var panel = new GameObject("MultipleSubModelSelectionView");
            foreach (var name in new[] { "BricksInfo", "BrickCount" })
            {
                new GameObject(name).AddComponent<UILabel>().transform.SetParent(panel.transform);
            }
            new GameObject("CreateIntoSubmodel").AddComponent<UIButton>().transform.SetParent(panel.transform);
            new GameObject("Scrollbar").transform.SetParent(panel.transform);
            var scrollView = new GameObject("ScrollView").AddComponent<UIPanel>();
            scrollView.height = 30f;
            scrollView.transform.SetParent(panel.transform);
            new GameObject("flowLayout").AddComponent<UIFlow>().transform.SetParent(scrollView.transform);
            var view = panel.AddComponent<BrickInfo_MultipleSubModelSelectionView>();

            view.changeInfo();

            Assert.Equal("4 Bricks Selected", panel.transform.Find("BricksInfo").GetComponent<UILabel>().text);
            Assert.Equal("+ 0 bricks.", panel.transform.Find("BrickCount").GetComponent<UILabel>().text);
            var items = panel.GetComponentsInChildren<UIWidget>().Where(w => w.name.StartsWith("ModelInfoItem")).ToList();
            Assert.Equal(2, items.Count);
            Assert.All(items, i => Assert.Equal("tower.ldr (2)", i.transform.Find("LabelForSubmodelName").GetComponent<UILabel>().text));
            Assert.True(panel.transform.Find("Scrollbar").gameObject.activeSelf);
            SelectionManager.Instance.clearSelection();
        }
    }
}
