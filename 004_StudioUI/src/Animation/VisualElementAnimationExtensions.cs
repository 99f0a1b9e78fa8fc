using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Animation
{
    public static class VisualElementAnimationExtensions
    {
        /// <summary>
        /// A tween of the element's scale from one factor to another.
        /// </summary>
        public static TweenBuilder AnimateScale(this VisualElement element, float from, float to, float duration)
        {
            return new TweenBuilder(new ActionTweenNode(duration, t =>
            {
                float factor = from + (to - from) * t;
                element.style.scale = new Scale(new Vector3(factor, factor, 1f));
            }));
        }
    }
}
