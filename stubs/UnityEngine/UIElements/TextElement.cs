// Stand-in for UnityEngine.UIElements.TextElement: an element that shows text.
namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = string.Empty;

        public bool enableRichText { get; set; } = true;
    }
}
