// Stand-in for UnityEngine.UIElements.VisualElement: the element tree, class list, inline style, enabled state, focus,
// scheduling and event dispatch (trickle-down, target, bubble-up, default action). No layout engine and no drawing:
// layout comes from the left/top/width/height style values that were set.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement : Focusable
    {
        // The UXML attributes every element reads (name and classes are read by the UXML loader).
        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits
        {
        }

        readonly List<VisualElement> _children = new List<VisualElement>();
        readonly List<string> _classes = new List<string>();
        readonly InlineStyle _style = new InlineStyle();
        VisualElement _parent;
        FocusController _rootFocusController;
        IVisualElementScheduler _scheduler;
        IResolvedStyle _resolvedStyle;

        public VisualElement()
        {
            hierarchy = new Hierarchy(this);
        }

        public string name { get; set; }

        public string tooltip { get; set; }

        public object userData { get; set; }

        /// <summary>
        /// A plain stored flag here; in Unity, visible reads and sets style.visibility.
        /// </summary>
        public bool visible { get; set; } = true;

        public VisualElement parent => hierarchy.parent;

        public Hierarchy hierarchy { get; }

        /// <summary>Where Add puts children; controls with inner parts (ScrollView) return an inner element.</summary>
        public virtual VisualElement contentContainer => this;

        public IStyle style => _style;

        public IResolvedStyle resolvedStyle => _resolvedStyle ??= new ResolvedStyle(this);

        public IVisualElementScheduler schedule => _scheduler ??= new VisualElementScheduler(this);

        public bool enabledSelf { get; private set; } = true;

        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

        public void SetEnabled(bool value) => enabledSelf = value;

        public override FocusController focusController
        {
            get
            {
                var root = this;
                while (root.parent != null)
                {
                    root = root.parent;
                }
                // Each root element gets its own FocusController here, even outside any panel; in
                // Unity, focusController comes from the panel and is null without one.
                return root._rootFocusController ??= new FocusController();
            }
        }

        public override void Focus()
        {
            // The element must be shown and enabled to take the focus.
            if (enabledInHierarchy)
            {
                base.Focus();
            }
        }

        public Rect layout
        {
            get
            {
                float Px(StyleLength l) => l.keyword == StyleKeyword.Undefined && l.value.unit == LengthUnit.Pixel ? l.value.value : 0f;
                float width = Px(style.width);
                float height = Px(style.height);
                // A percent size is taken of the parent's size.
                if (style.width.keyword == StyleKeyword.Undefined && style.width.value.unit == LengthUnit.Percent && parent != null)
                {
                    width = parent.layout.width * style.width.value.value / 100f;
                }
                if (style.height.keyword == StyleKeyword.Undefined && style.height.value.unit == LengthUnit.Percent && parent != null)
                {
                    height = parent.layout.height * style.height.value.value / 100f;
                }
                // A percent left or top counts as 0, and so does a percent size on an element with
                // no parent; Unity's layout engine resolves both.
                return new Rect(Px(style.left), Px(style.top), width, height);
            }
        }

        public Rect worldBound
        {
            get
            {
                // Only the left and top offsets of ancestors add up here; unlike Unity, scale
                // styles and ScrollView offsets do not change worldBound.
                var rect = layout;
                var origin = parent == null ? Vector2.zero : new Vector2(parent.worldBound.x, parent.worldBound.y);
                return new Rect(origin.x + rect.x, origin.y + rect.y, rect.width, rect.height);
            }
        }

        // Children

        public int childCount => contentContainer == this ? _children.Count : contentContainer.childCount;

        public VisualElement this[int index] => contentContainer == this ? _children[index] : contentContainer[index];

        public IEnumerable<VisualElement> Children() => contentContainer == this ? _children.ToArray() : contentContainer.Children();

        public int IndexOf(VisualElement element) => contentContainer == this ? _children.IndexOf(element) : contentContainer.IndexOf(element);

        public void Add(VisualElement child)
        {
            if (contentContainer == this)
            {
                hierarchy.Add(child);
            }
            else
            {
                contentContainer.Add(child);
            }
        }

        public void Insert(int index, VisualElement element)
        {
            if (contentContainer == this)
            {
                hierarchy.Insert(index, element);
            }
            else
            {
                contentContainer.Insert(index, element);
            }
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this)
            {
                hierarchy.Remove(element);
            }
            else
            {
                contentContainer.Remove(element);
            }
        }

        public void RemoveAt(int index) => Remove(this[index]);

        public void Clear()
        {
            if (contentContainer == this)
            {
                hierarchy.Clear();
            }
            else
            {
                contentContainer.Clear();
            }
        }

        public void RemoveFromHierarchy() => parent?.hierarchy.Remove(this);

        public bool Contains(VisualElement child)
        {
            for (var e = child; e != null; e = e.parent)
            {
                if (e == this)
                {
                    return true;
                }
            }
            return false;
        }

        public void BringToFront()
        {
            var p = parent;
            if (p != null)
            {
                p.hierarchy.Remove(this);
                p.hierarchy.Add(this);
            }
        }

        // Class list

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !_classes.Contains(className))
            {
                _classes.Add(className);
            }
        }

        public void RemoveFromClassList(string className) => _classes.Remove(className);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable)
            {
                AddToClassList(className);
            }
            else
            {
                RemoveFromClassList(className);
            }
        }

        public bool ClassListContains(string cls) => _classes.Contains(cls);

        // Events

        /// <summary>
        /// Dispatches at once: trickle-down callbacks from the root to the parent, the target's callbacks, bubble-up
        /// callbacks from the parent to the root, then the target's default actions unless prevented.
        /// </summary>
        public override void SendEvent(EventBase e)
        {
            // Dispatches even when the element is in no panel; Unity's SendEvent passes the event
            // to the element's panel and drops it without one.
            if (e == null)
            {
                return;
            }

            var target = e.target as VisualElement ?? this;
            e.target = target;

            var path = new List<VisualElement>();
            for (var p = target.parent; p != null; p = p.parent)
            {
                path.Add(p);
            }

            if (e.tricklesDown)
            {
                for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--)
                {
                    Deliver(e, path[i], PropagationPhase.TrickleDown);
                }
            }

            if (!e.isPropagationStopped)
            {
                Deliver(e, target, PropagationPhase.AtTarget);
            }

            if (e.bubbles)
            {
                for (int i = 0; i < path.Count && !e.isPropagationStopped; i++)
                {
                    Deliver(e, path[i], PropagationPhase.BubbleUp);
                }
            }

            if (!e.isDefaultPrevented)
            {
                Deliver(e, target, PropagationPhase.DefaultActionAtTarget);
                Deliver(e, target, PropagationPhase.DefaultAction);
            }

            e.currentTarget = null;
            e.propagationPhase = PropagationPhase.None;
        }

        static void Deliver(EventBase e, VisualElement element, PropagationPhase phase)
        {
            e.currentTarget = element;
            e.propagationPhase = phase;
            element.HandleEvent(e);
        }

        /// <summary>Tree of one element: its real children, parent and insertion, whatever contentContainer says.</summary>
        public readonly struct Hierarchy
        {
            readonly VisualElement _owner;

            internal Hierarchy(VisualElement owner)
            {
                _owner = owner;
            }

            public VisualElement parent => _owner._parent;

            public int childCount => _owner._children.Count;

            public VisualElement this[int index] => _owner._children[index];

            public IEnumerable<VisualElement> Children() => _owner._children.ToArray();

            public void Add(VisualElement child) => Insert(_owner._children.Count, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null)
                {
                    throw new ArgumentNullException(nameof(child));
                }
                if (child.Contains(_owner))
                {
                    throw new InvalidOperationException("Cannot add an element to itself or to one of its children.");
                }

                var oldParent = child.parent;
                if (oldParent != null)
                {
                    int oldIndex = oldParent._children.IndexOf(child);
                    oldParent._children.Remove(child);
                    if (oldParent == _owner && oldIndex < index)
                    {
                        index--;
                    }
                }
                // An index past the end appends the child here; Unity throws
                // ArgumentOutOfRangeException for it.
                _owner._children.Insert(Math.Min(index, _owner._children.Count), child);
                // No attach, detach or geometry events follow a change of parent here, unlike
                // Unity, which sends AttachToPanelEvent and DetachFromPanelEvent when an element
                // joins or leaves a panel.
                child._parent = _owner;
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.parent != _owner)
                {
                    throw new ArgumentException("This element is not a child of this element.");
                }
                _owner._children.Remove(child);
                child._parent = null;
            }

            public void RemoveAt(int index) => Remove(_owner._children[index]);

            public void Clear()
            {
                foreach (var child in _owner._children.ToArray())
                {
                    Remove(child);
                }
            }
        }
    }
}
