// Stand-in machinery (no engine counterpart in this form): the inline style of one element.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Opacity and scale start as set values (1 and no scale) in this stub, whereas UIElements
    /// reports an unset inline property with the Null keyword.
    /// </summary>
    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }

        public StyleBackground backgroundImage { get; set; }

        public StyleColor backgroundColor { get; set; }

        public StyleLength width { get; set; }

        public StyleLength height { get; set; }

        public StyleLength left { get; set; }

        public StyleLength top { get; set; }

        public StyleLength right { get; set; }

        public StyleLength bottom { get; set; }

        public StyleFloat flexGrow { get; set; }

        public StyleFloat flexShrink { get; set; }

        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }

        public StyleFloat opacity { get; set; } = 1f;

        public StyleScale scale { get; set; } = Scale.None();

        public StyleEnum<FlexDirection> flexDirection { get; set; }

        public StyleEnum<Align> alignItems { get; set; }

        public StyleLength paddingTop { get; set; }

        public StyleLength paddingBottom { get; set; }

        public StyleLength marginRight { get; set; }

        public StyleEnum<TextOverflow> textOverflow { get; set; }

        public StyleEnum<Overflow> overflow { get; set; }
    }
}
