/*
 * Shows one shared tooltip panel with optional keyboard-shortcut text and a help link, hides it
 * when the pointer leaves a UI object, and opens the help link when the panel is clicked. The
 * constructor creates the panel and subscribes to its clicks. Zenject then calls Initialize, which
 * publishes the static Instance and hooks UICamera hover events; Dispose undoes both and closes
 * the panel. ShowTooltip records the help-link key that the click handler reads later, so a click
 * opens the link of the most recently shown tooltip.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Globalization;
using JetBrains.Annotations;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Views;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI.Handler;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    [UsedImplicitly]
    public class TooltipService : ITooltipService, ITooltipHandler<StudioTooltip>, IInitializable, IDisposable
    {
        private readonly IKeyboardShortcutsMapService _keyboardShortcutsMapService;
        private readonly TooltipPanel _tooltipPanel;

        private readonly IURLOpener _urlOpener;
        private readonly IExternalLinksService _externalLinksService;
        
        private ExternalLinkKeyEnum _helpLinkKey;

        public static TooltipService Instance { get; private set; }

        public TooltipService(
            IKeyboardShortcutsMapService keyboardShortcutsMapService,
            TooltipPanel.Factory tooltipPanelFactory,
            IURLOpener urlOpener, IExternalLinksService externalLinksService)
        {
            _externalLinksService = externalLinksService;
            _urlOpener = urlOpener;
            _keyboardShortcutsMapService = keyboardShortcutsMapService;

            _tooltipPanel = tooltipPanelFactory.Create();
            _tooltipPanel.Clicked += HandleTooltipPanelClicked;
        }
        /// <summary>
        /// True while Command or Ctrl is held, which matches the Ctrl + Click hint added to
        /// tooltips that carry a help link.
        /// </summary>
        public bool IsClickPropagationStopped => KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl;

        public bool IsTooltipVisible => _tooltipPanel.IsVisible;
        public string TooltipText => _tooltipPanel.CurrentText;

        public void ShowTooltip(string text, KeyboardShortcutItemT shortcut = KeyboardShortcutItemT.None, ExternalLinkKeyEnum helpLinkKey = ExternalLinkKeyEnum.None)
        {
            string processedText = text;

            // The shortcut suffix is added only when the map knows the shortcut and returns a
            // non-empty string. For example, text "Select" with shortcut string "shift a" becomes
            // "Select (Shift A)".
            if (shortcut != KeyboardShortcutItemT.None &&
                _keyboardShortcutsMapService.TryGetShortcutString(shortcut, out string keyboardShortcutString) &&
                !string.IsNullOrEmpty(keyboardShortcutString))
                processedText += " (" + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(keyboardShortcutString) + ")";
            

            _helpLinkKey = helpLinkKey;
            if (_helpLinkKey != ExternalLinkKeyEnum.None)
                processedText += "\nCtrl + Click for more info";
            
            
            _tooltipPanel.ShowTooltip(processedText);
            // The panel intercepts clicks only when a help link exists, so tooltips without one
            // let clicks pass through.
            _tooltipPanel.InterceptClicks = _helpLinkKey != ExternalLinkKeyEnum.None;
        }

        public void ShowTooltip(StudioTooltip data, string defaultText = null)
        {
            // When the object's text is null or empty, the default is written back into the passed
            // StudioTooltip, so the caller's object keeps that text afterwards.
            data.Text = string.IsNullOrEmpty(data.Text) ? defaultText : data.Text;
            ShowTooltip(data.Text, data.Shortcut, data.HelpLinkKey);
        }

        public void HideTooltip() => _tooltipPanel.HideTooltip();

        private void HandleTooltipPanelClicked()
        {
            if (_externalLinksService.TryGetExternalLink(_helpLinkKey, out var link)) 
                _urlOpener.OpenURL(link);
        }
        
        private void HandleUICameraOnHover(GameObject go, bool state)
        {
            // Only a hover-out hides the tooltip; a hover-in is left to callers of ShowTooltip.
            if (!state)
                HideTooltip();
        }

        #region Zenject lifecycle
        
        public void Initialize()
        {
            Instance = this;
            UICamera.onHover += HandleUICameraOnHover;
        }
        
        public void Dispose()
        {
            _tooltipPanel.Close();
            Instance = null;
            UICamera.onHover -= HandleUICameraOnHover;
        }
        
        #endregion
    }
}
