// Stand-in for UnityEngine.UIElements.GroupBox: a container that makes the radio buttons in it one group.
namespace UnityEngine.UIElements
{
    public class GroupBox : BindableElement
    {
        public GroupBox() : this(null)
        {
        }

        public GroupBox(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }
}
