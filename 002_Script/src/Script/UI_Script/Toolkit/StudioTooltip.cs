using System;
using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI.Handler;

namespace Script.UI_Script.Toolkit
{
    /// <summary>
    /// The tooltip info to be used when showing tooltips in Studio.
    /// </summary>
    public struct StudioTooltip : ITooltipData, IEquatable<StudioTooltip>
    {
        /// <summary>
        /// The text to show
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// The shortcut to show (nothing shown if it is <see cref="KeyboardShortcutItemT.None"/>).
        /// </summary>
        public KeyboardShortcutItemT Shortcut { get; set; }
        /// <summary>
        /// The help link to show (nothing shown if it is <see cref="ExternalLinkKeyEnum.None"/>).
        /// </summary>
        public ExternalLinkKeyEnum HelpLinkKey { get; set; }

        /// <summary>
        /// If <see cref="HelpLinkKey"/> is set to anything other than <see cref="ExternalLinkKeyEnum.None"/>, the tooltip should have stopped click events from propagating.
        /// <para>The right-side help button will open the given help link when clicked, and should block the tooltip from passing on the click event when this is enabled.</para>
        /// </summary>
        public bool StopClickPropagation => HelpLinkKey != ExternalLinkKeyEnum.None;

        /// <inheritdoc cref="Equals(object)"/>
        public bool Equals(StudioTooltip other) => Text == other.Text && Shortcut == other.Shortcut && HelpLinkKey == other.HelpLinkKey;

        /// <inheritdoc cref="Equals(object)"/>
        /// <returns>If the given object is of type <see cref="StudioTooltip"/> and has the same contents as this object.</returns>
        public override bool Equals(object obj)
        {
            // Only a boxed StudioTooltip can compare equal; null or any other type gives false.
            if (obj is StudioTooltip other)
            {
                // Text uses string equality, so two tooltips with the same text and keys are equal
                // even when they are different string instances.
                return Equals(other);
            }

            return false;
        }

        /// <inheritdoc cref="object.GetHashCode"/>
        public override int GetHashCode() => HashCode.Combine(Text, (int)Shortcut, (int)HelpLinkKey);
    }
}
