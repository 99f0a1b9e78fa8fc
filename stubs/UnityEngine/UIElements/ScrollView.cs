// Stand-in for UnityEngine.UIElements.ScrollView: a viewport, a content container and two scrollers that hold the offset.
namespace UnityEngine.UIElements
{
    public class ScrollView : VisualElement
    {
        readonly VisualElement _content;

        public ScrollView()
        {
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            _content = new VisualElement { name = "unity-content-container" };
            verticalScroller = new Scroller { name = "unity-vertical-scroller" };
            horizontalScroller = new Scroller { name = "unity-horizontal-scroller" };
            hierarchy.Add(contentViewport);
            contentViewport.hierarchy.Add(_content);
            hierarchy.Add(verticalScroller);
            hierarchy.Add(horizontalScroller);
        }

        public override VisualElement contentContainer => _content;

        public VisualElement contentViewport { get; }

        public Scroller verticalScroller { get; }

        public Scroller horizontalScroller { get; }

        public float mouseWheelScrollSize { get; set; } = 18f;

        public Vector2 scrollOffset
        {
            get => new Vector2(horizontalScroller.value, verticalScroller.value);
            // Only the scroller values change; unlike Unity, the content container is not moved,
            // so children keep their worldBound.
            set
            {
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
            }
        }
    }
}
