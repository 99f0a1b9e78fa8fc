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
    }
}
