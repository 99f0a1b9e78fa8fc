/*
 * A tooltip handler for StudioTooltip that reports visibility and the current text. It shows text
 * with an optional shortcut and help link, and the None defaults mean neither is shown.
 */
using Script.UI_Script.Toolkit;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI.Handler;

namespace Script.Services
{
    public interface ITooltipService : ITooltipHandler<StudioTooltip>
    {
        bool IsTooltipVisible { get; }
        
        string TooltipText { get; }
        
        void ShowTooltip(string text, KeyboardShortcutItemT shortcut = KeyboardShortcutItemT.None,
        	ExternalLinkKeyEnum helpLinkKey = ExternalLinkKeyEnum.None);
    }
}
