// Stand-in machinery (no engine counterpart in this form): resolved values read from an element's inline style.
namespace UnityEngine.UIElements
{
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        readonly VisualElement _element;

        public ResolvedStyle(VisualElement element)
        {
            _element = element;
        }

        /// <summary>
        /// Only the inline style is read, so style-sheet and inherited values are missed, unlike
        /// Unity's resolvedStyle.
        /// </summary>
        IStyle Style => _element.style;

        public DisplayStyle display => Style.display.keyword == StyleKeyword.Undefined ? Style.display.value : DisplayStyle.Flex;

        public Background backgroundImage => Style.backgroundImage.keyword == StyleKeyword.Undefined ? Style.backgroundImage.value : default;

        public Color backgroundColor => Style.backgroundColor.keyword == StyleKeyword.Undefined ? Style.backgroundColor.value : default;

        public float width => _element.layout.width;

        public float height => _element.layout.height;

        public Scale scale => Style.scale.keyword == StyleKeyword.Undefined ? Style.scale.value : Scale.None();

        public float opacity => Style.opacity.keyword == StyleKeyword.Undefined ? Style.opacity.value : 1f;
    }
}
