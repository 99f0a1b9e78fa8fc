/*
 * Shows one tooltip panel, made by a factory at construction, whose text is built from a message,
 * an optional keyboard shortcut label and an optional help-link hint. Initialize publishes the
 * service as the static Instance and hooks UI camera hover, so any object losing hover hides the
 * tooltip; Dispose closes the panel and undoes both. The help-link key from the latest ShowTooltip
 * call is kept so a later click on the panel can open the matching external link. TooltipViewData
 * passes through a mapping service first, and ShouldStopClickPropagation uses the same mapping to
 * decide whether a Ctrl or Command click belongs to the help link.
 */
using System;
using Studio.UI.Handler;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Presentation.Data;
using Studio.Presentation.Services;
using Studio.View.Data;
using Studio.View.Overlay;
using UI_Script.Toolkit.Views;
using Zenject;

namespace Services
{
    public class TooltipService : ITooltipService, ITooltipHandler<TooltipViewData>, IInitializable, IDisposable
    {
        private readonly IKeyboardShortcutsMapService _keyboardShortcutsMapService;
        private readonly ITooltipPanel _tooltipPanel;
        private readonly ILinkHandler _linkHandler;
        private readonly IExternalLinksService _externalLinksService;
        private readonly ITooltipMappingService _tooltipMappingService;

        /// <summary>
        /// Help-link key of the tooltip shown last; each ShowTooltip call overwrites it, and
        /// HandleTooltipPanelClicked reads it.
        /// </summary>
        private ExternalLinkKeyEnum _helpLinkKey;

        public static TooltipService Instance { get; private set; }

        public bool IsTooltipVisible => _tooltipPanel.IsVisible;
        public string TooltipText => _tooltipPanel.CurrentText;

        public TooltipService(IKeyboardShortcutsMapService keyboardShortcutsMapService, TooltipPanel.Factory tooltipPanelFactory,  ILinkHandler linkHandler, IExternalLinksService externalLinksService, ITooltipMappingService tooltipMappingService)
        {
            _keyboardShortcutsMapService = keyboardShortcutsMapService;
            // The panel is created per service instance, here rather than in Initialize, so the
            // click subscription below can be made at once.
            _tooltipPanel = tooltipPanelFactory.Create();
            _linkHandler = linkHandler;
            _externalLinksService = externalLinksService;
            _tooltipMappingService = tooltipMappingService;
            _tooltipPanel.Clicked += HandleTooltipPanelClicked;
        }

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

        public void ShowTooltip(string text, KeyboardShortcut shortcut = KeyboardShortcut.None, ExternalLinkKeyEnum helpLinkKey = ExternalLinkKeyEnum.None)
        {
            string tooltipText = text;

            // The label is appended only when the shortcut is not None, the lookup succeeds and
            // the returned string is not empty. Example: "Save" with shortcut string "shift tab"
            // becomes "Save (Shift Tab)".
            if (shortcut != KeyboardShortcut.None && _keyboardShortcutsMapService.TryGetShortcutString(shortcut, out var shortcutString))
            {
                if (!string.IsNullOrEmpty(shortcutString))
                {
                    tooltipText += " (" + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(shortcutString) + ")";
                }
            }

            _helpLinkKey = helpLinkKey;

            if (helpLinkKey != ExternalLinkKeyEnum.None)
            {
                // The hint goes on its own line after any shortcut label, so a tooltip with both
                // reads "Save (Shift Tab)" and then the Ctrl + Click line.
                tooltipText += "\nCtrl + Click for more info";
            }
            
            _tooltipPanel.ShowTooltip(tooltipText);
            // Click interception is turned on exactly when a help-link key was given, matching the
            // hint added above.
            _tooltipPanel.InterceptClicks = _helpLinkKey != ExternalLinkKeyEnum.None;
        }

        public void ShowTooltip(TooltipViewData data, string defaultText = null)
        {
            // The fallback text is used only when Text is null; an empty string is kept as it is.
            data.Text ??= defaultText;
            var mappedData = _tooltipMappingService.MapTooltip(data);
            ShowTooltip(mappedData.Text, mappedData.Shortcut, mappedData.HelpLinkKey);
        }

        public bool ShouldStopClickPropagation(TooltipViewData data)
        {
            // With neither Ctrl nor Command held, clicks always propagate; with one held, they
            // stop only if the mapped data carries a help-link key.
            if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl) return false;
            var mappedData = _tooltipMappingService.MapTooltip(data);
            return mappedData.HelpLinkKey != ExternalLinkKeyEnum.None;
        }

        public void HideTooltip()
        {
            _tooltipPanel.HideTooltip();
        }

        void HandleTooltipPanelClicked()
        {
            // Uses the key stored by the last ShowTooltip; if the links service has no link for
            // it, the click does nothing.
            if (_externalLinksService.TryGetExternalLink(_helpLinkKey, out var link))
            {
                _linkHandler.OpenLink(link);
            }
        }

        private void HandleUICameraOnHover(UnityEngine.GameObject go, bool state)
        {
            // Any object ending its hover hides the tooltip, whichever object showed it; becoming
            // hovered is ignored here.
            if (!state)
            {
                HideTooltip();
            }
        }
    }
}
