// Stand-in for UnityEngine.UIElements.NavigationMoveEvent: arrow or tab navigation away from the focused element.
namespace UnityEngine.UIElements
{
    public class NavigationMoveEvent : EventBase<NavigationMoveEvent>
    {
        public enum Direction
        {
            None,
            Left,
            Up,
            Right,
            Down,
            Next,
            Previous
        }

        public Direction direction { get; private set; }

        public static NavigationMoveEvent GetPooled(Direction direction)
        {
            var e = GetPooled();
            e.direction = direction;
            return e;
        }
    }
}
