// Stand-in for UnityEngine.UIElements.Label.
namespace UnityEngine.UIElements
{
    public class Label : TextElement
    {
        public Label()
        {
        }

        public Label(string text)
        {
            this.text = text;
        }
    }
}
