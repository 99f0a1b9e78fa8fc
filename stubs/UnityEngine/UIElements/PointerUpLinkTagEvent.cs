// Stand-in for UnityEngine.UIElements.PointerUpLinkTagEvent: the pointer and a <link> tag of a text element (the stand-in does no text
// layout, so whoever sends it names the link).
namespace UnityEngine.UIElements
{
    public class PointerUpLinkTagEvent : EventBase<PointerUpLinkTagEvent>
    {
        public string linkID { get; private set; }

        public string linkText { get; private set; }

        public static PointerUpLinkTagEvent GetPooled(string linkID, string linkText)
        {
            var e = GetPooled();
            e.linkID = linkID;
            e.linkText = linkText;
            return e;
        }
    }
}
