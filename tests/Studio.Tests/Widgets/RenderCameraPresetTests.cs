/*
 * Checks the render camera preset list. Only the current preset shows its check, and neither
 * Default nor the current preset offers a sub-menu. The trash button asks for confirmation, and
 * Yes deletes the preset, closes the list and rewrites the saved presets file.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class RenderCameraPresetTests
    {
        [Fact]
        public void PresetListChecksCurrentAndDeletesAnotherAfterConfirmation()
        {
            HostScene.LoadFirstScene(out _);
            // Cleared first so only the three presets made here are listed.
            var presets = RenderManager.Instance.m_RendererConfigDic_Camera;
            presets.Clear();
            presets["Default"] = new RenderCameraConfig();
            presets["Close up"] = new RenderCameraConfig();
            presets["Top"] = new RenderCameraConfig();
            RenderPref.Instance.Eyesight_Camera_PresetName = "Close up";
            var popUp = (GameObject)Object.Instantiate(Resources.Load("UI Elements/PopUpList/RenderCameraConfigPopUp"));
            PlayerLoopStandIn.RunFrame();
            // Items are keyed by their text, so a duplicate name would throw here.
            var items = popUp.GetComponentsInChildren<Ins_MenuItem_Style>().ToDictionary(i => i.OriginalText);

            Assert.Equal(new[] { "Close up", "Default", "Top" }, items.Keys.OrderBy(k => k));
            Assert.True(items["Close up"].transform.Find("check").gameObject.activeSelf);
            Assert.False(items["Top"].transform.Find("check").gameObject.activeSelf);
            Assert.False(items["Default"].IsShowSubMenu || items["Close up"].IsShowSubMenu);
            // The trash button opens a YesNoWindow instead of deleting at once.
            UICamera.Notify(items["Top"].m_Button_Trash.gameObject, "OnClick", null);
            PlayerLoopStandIn.RunFrame();
            var confirm = Object.FindObjectOfType<YesNoWindow>();
            Assert.Equal("Are you sure you want to delete \"Top\"", confirm.transform.Find("Panel/Msg").GetComponent<UILabel>().text);
            UICamera.Notify(confirm.transform.Find("Panel/Yes").gameObject, "OnClick", null);
            PlayerLoopStandIn.RunFrame();

            // Unity's == is true for the destroyed pop-up.
            Assert.True(popUp == null);
            Assert.Equal(new[] { "Close up", "Default" }, presets.Keys.OrderBy(k => k));
            var saved = File.ReadAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "RenderCameraPresets.json"));
            Assert.DoesNotContain("Top", saved);
        }
    }
}
