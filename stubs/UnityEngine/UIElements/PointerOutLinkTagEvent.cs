// Stand-in for UnityEngine.UIElements.PointerOutLinkTagEvent: the pointer and a <link> tag of a text element (the stand-in does no text
// layout, so whoever sends it names the link).
namespace UnityEngine.UIElements
{
    public class PointerOutLinkTagEvent : EventBase<PointerOutLinkTagEvent>
    {
        public string linkID { get; private set; }

        public string linkText { get; private set; }

        public static PointerOutLinkTagEvent GetPooled(string linkID, string linkText)
        {
            var e = GetPooled();
            e.linkID = linkID;
            e.linkText = linkText;
            return e;
        }
    }
}
