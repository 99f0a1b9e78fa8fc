/*
 * Checks the currency pop-up. A click opens the list loaded from the CurrencyPopUp prefab, and
 * only US Dollar, the default, shows its check icon. Picking an item passes it to
 * Preference_Currency.onChange and closes the list.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class CurrencyListTests
    {
        [Fact]
        public void CurrencyButtonListsCurrenciesChecksTheDefaultAndPassesOnThePick()
        {
            HostScene.LoadFirstScene(out _);
            var button = new GameObject("Currency");
            var root = button.AddComponent<SBPopupListRoot>();
            root.listPrefab = (GameObject)Resources.Load("UI Elements/PopUpList/CurrencyPopUp");
            var relay = button.AddComponent<Preference_Currency>();
            SBMenuItem picked = null;
            relay.onChange = item => picked = item;
            PlayerLoopStandIn.RunFrame();

            UICamera.Notify(button, "OnClick", null);
            PlayerLoopStandIn.RunFrame();
            // FindObjectsOfType gives no set order, hence the sort below.
            var items = Object.FindObjectsOfType<SBMenuItem_Style1>();

            Assert.True(root.isOpen);
            Assert.Equal(new[] { "British Pound", "Euro", "Norwegian Krone", "US Dollar" }, items.Select(i => i.OriginalText).OrderBy(n => n));
            Assert.All(items, i => Assert.Equal(i.OriginalText == "US Dollar", i.transform.Find("icon").gameObject.activeSelf));
            // The pick is handed to onChange on the next frame.
            UICamera.Notify(items.First(i => i.OriginalText == "Norwegian Krone").gameObject, "OnClick", null);
            PlayerLoopStandIn.RunFrame();

            Assert.Equal("Norwegian Krone", picked.OriginalText);
            Assert.False(root.isOpen);
        }
    }
}
