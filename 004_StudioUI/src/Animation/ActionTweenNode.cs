/*
 * Feeds a callback a progress from 0 to 1 over a fixed duration.
 */
using System;

namespace Studio.UI.Animation
{
    internal sealed class ActionTweenNode : TweenNode
    {
        private readonly float _duration;
        private readonly Action<float> _apply;

        public ActionTweenNode(float duration, Action<float> apply)
        {
            _duration = duration;
            _apply = apply;
        }

        public override float Duration => _duration;

        /// <summary>
        /// A non-positive duration reports 1 at once. Otherwise time 0.5 with duration 2 gives
        /// 0.25, and times past the end stay at 1.
        /// </summary>
        public override void Apply(float time) => _apply(_duration <= 0f ? 1f : Math.Clamp(time / _duration, 0f, 1f));
    }
}
