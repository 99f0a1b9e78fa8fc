/*
 * Checks three dialog windows built through their Instantiate methods. TextInputWindow validates
 * names with textChecker and InvalidCharacters. TryAgainWindow reports true for Try Again and
 * false for Close. UpdateCancelWindow grows to fit its message and calls onCancel from its Not now
 * button. Each window must be destroyed and leave no UI event filter or overlay shadow behind.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class DialogWindowTests
    {
        private static void Click(Component window, string path)
        {
            UICamera.Notify(window.transform.Find(path).gameObject, "OnClick", null);
        }

        [Fact]
        public void TextInputRejectsUsedNameAndBadCharactersThenSubmitsValidName()
        {
            HostScene.LoadFirstScene(out _);
            var window = TextInputWindow.Instantiate("Name", "Rename Model", "Model 1");
            var used = new HashSet<string> { "Car", "Model 1" };
            string submitted = null;
            // textChecker returns false for a name already in use, which brings up the "is already
            // used" message.
            window.textChecker = name => !used.Contains(name);
            window.InvalidCharacters = new[] { '/' };
            window.onSubmit = name => submitted = name;
            PlayerLoopStandIn.RunFrame();
            var input = window.transform.Find("Panel/textInputField").GetComponent<UIInput>();
            var error = window.transform.Find("Panel/ErrorMsg").GetComponent<UILabel>();

            input.value = "Car";
            Click(window, "Panel/Okay");
            Assert.Equal("Car is already used.", error.text);
            input.value = "a/b";
            // Submitting from the input applies the same checks as the Okay button.
            input.Submit();
            Assert.Equal("Input contains invalid characters: /", error.text);
            // Case and spaces differ from the used "Model 1", so the exact-match checker accepts
            // it and the value is passed on untrimmed.
            input.value = " model 1 ";
            Click(window, "Panel/Okay");
            PlayerLoopStandIn.RunFrame();

            Assert.Equal(" model 1 ", submitted);
            // Unity's == is true for a destroyed object.
            Assert.True(window == null);
            Assert.Empty(UICamera.filterEventNotifyByTag);
        }

        [Fact]
        public void TryAgainReportsRetryAndCloseReportsNo()
        {
            HostScene.LoadFirstScene(out _);
            var answers = new List<bool>();
            // Two windows open together; each answers only its own Submitted handler.
            var first = TryAgainWindow.Instantiate("Failed to add to wanted list.", "Error");
            first.Submitted += answers.Add;
            var second = TryAgainWindow.Instantiate();
            second.Submitted += answers.Add;
            PlayerLoopStandIn.RunFrame();

            Assert.Equal("Failed to add to wanted list.", first.transform.Find("Panel/Msg").GetComponent<UILabel>().text);
            Click(first, "Panel/TryAgain");
            Click(second, "Panel/Title/Close");
            PlayerLoopStandIn.RunFrame();

            // Answers arrive in click order: Try Again gives true, Close gives false.
            Assert.Equal(new[] { true, false }, answers);
            Assert.True(first == null && second == null);
            Assert.False(PanelForOverlay.IsShadowShown);
        }

        [Fact]
        public void UpdateCancelGrowsWithTheMessageAndNotNowCancels()
        {
            HostScene.LoadFirstScene(out _);
            // A 100-character message must make the window 172 high, with the message's bottom
            // anchored at -102.
            var window = UpdateCancelWindow.Instantiate(new string('x', 100), "Update available");
            bool cancelled = false, submitted = false;
            window.onCancel = () => cancelled = true;
            window.onSubmit = () => submitted = true;
            // Relabels the Not now button without changing what it does.
            window.CancelText = "Later";
            PlayerLoopStandIn.RunFrame();

            Assert.Equal(172, window.GetComponent<UIWidget>().height);
            Assert.Equal(-102, window.transform.Find("Panel/Msg").GetComponent<UILabel>().bottomAnchor.absolute);
            Assert.Equal("Later", window.transform.Find("Panel/Not now/Label").GetComponent<UILabel>().text);
            Click(window, "Panel/Not now");
            PlayerLoopStandIn.RunFrame();

            Assert.True(cancelled);
            Assert.False(submitted);
            Assert.True(window == null);
        }
    }
}
