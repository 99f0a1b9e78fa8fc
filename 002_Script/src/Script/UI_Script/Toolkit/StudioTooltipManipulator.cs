using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI.Handler;
using Studio.UI.Manipulators;

namespace Script.UI_Script.Toolkit
{
    /// <summary>
    /// Tooltip manipulator class for Studio.UI modal
    /// </summary>
    public class StudioTooltipManipulator : TooltipManipulator<StudioTooltip>
    {
        /// <summary>
        /// Access text/content of tooltip
        /// </summary>
        public string TooltipText
        {
            // Each setter builds a new StudioTooltip that copies the other two fields, so changing
            // one field keeps the rest.
            get => TooltipData.Text;
            // TooltipData is reassigned as a whole rather than edited in place, because
            // StudioTooltip is a struct.
            set => TooltipData = new StudioTooltip { Text = value, Shortcut = this.TooltipData.Shortcut, HelpLinkKey = TooltipData.HelpLinkKey };
        }

        /// <summary>
        /// Access keyboard shortcut item of tooltip
        /// </summary>
        public KeyboardShortcutItemT Shortcut
        {
            get => TooltipData.Shortcut;
            set => TooltipData = new StudioTooltip { Text = this.TooltipData.Text, Shortcut = value, HelpLinkKey = TooltipData.HelpLinkKey };
        }
        
        /// <summary>
        /// Access the key for the help link of the tooltip
        /// </summary>
        public ExternalLinkKeyEnum HelpLinkKey
        {
            get => TooltipData.HelpLinkKey;
            // Reassigning the whole value keeps Text and Shortcut as they are while only the help
            // link changes.
            set => TooltipData = new StudioTooltip { Text = TooltipData.Text, Shortcut = TooltipData.Shortcut, HelpLinkKey = value };
        }
        
        /// <summary>
        /// Creates the tooltip manipulator
        /// </summary>
        /// <param name="tooltipHandler">The tooltipHandler handling the display of this tooltip</param>
        /// <param name="text">The text to display in the tooltip</param>
        /// <param name="shortcutItem">Keyboard shortcut item to display with tooltip</param>
        /// <param name="helpLinkKey">The identifier of the link which is opened when the help button shown in the tooltip is clicked on. Is not shown if key is ExternalLinkKeyEnum.None</param>
        /// <param name="timeDelay">The hover time before showing tooltip in seconds</param>
        /// <param name="allowClick">If clicks should be allowed while the tooltip is shown</param>
        public StudioTooltipManipulator(ITooltipHandler<StudioTooltip> tooltipHandler, 
            string text = null, 
            KeyboardShortcutItemT shortcutItem = KeyboardShortcutItemT.None,
            ExternalLinkKeyEnum helpLinkKey = ExternalLinkKeyEnum.None,
            float timeDelay = 0.5f, 
            bool allowClick = false) : 
                base(
                    tooltipHandler,
                    new StudioTooltip{ Text = text, Shortcut = shortcutItem, HelpLinkKey = helpLinkKey },
                    timeDelay, 
                    allowClick) { }
    }
}
