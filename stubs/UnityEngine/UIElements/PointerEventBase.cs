// Stand-in for UnityEngine.UIElements.PointerEventBase<T>: pointer events with a panel position.
namespace UnityEngine.UIElements
{
    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        public Vector3 position { get; set; }

        public Vector3 localPosition { get; set; }

        public int button { get; set; }

        public EventModifiers modifiers { get; set; }

        public static T GetPooled(Vector2 position)
        {
            var e = GetPooled();
            e.position = position;
            // Unlike Unity, localPosition is not made relative to the target.
            e.localPosition = position;
            return e;
        }
    }
}
