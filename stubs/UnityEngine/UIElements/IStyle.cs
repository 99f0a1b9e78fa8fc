// Stand-in for UnityEngine.UIElements.IStyle: the inline style values the code sets.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Holds only these properties; Unity's IStyle has many more, such as margins, borders and
    /// fonts.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }

        StyleBackground backgroundImage { get; set; }

        StyleColor backgroundColor { get; set; }

        StyleLength width { get; set; }

        StyleLength height { get; set; }

        StyleLength left { get; set; }

        StyleLength top { get; set; }

        StyleLength right { get; set; }

        StyleLength bottom { get; set; }

        StyleFloat flexGrow { get; set; }

        StyleFloat flexShrink { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }

        StyleFloat opacity { get; set; }

        StyleScale scale { get; set; }

        StyleEnum<FlexDirection> flexDirection { get; set; }

        StyleEnum<Align> alignItems { get; set; }

        StyleLength paddingTop { get; set; }

        StyleLength paddingBottom { get; set; }

        StyleLength marginRight { get; set; }

        StyleEnum<TextOverflow> textOverflow { get; set; }

        StyleEnum<Overflow> overflow { get; set; }
    }
}
