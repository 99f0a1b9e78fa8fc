/*
 * Repeats one tween node for a number of legs that alternate forward and backward. It maps overall
 * time to a leg index and to a local time within that leg.
 */
using System;

namespace Studio.UI.Animation
{
    internal sealed class PingPongTweenNode : TweenNode
    {
        private readonly TweenNode _node;
        private readonly int _count;

        public PingPongTweenNode(TweenNode node, int count)
        {
            _node = node;
            // A zero or negative count still plays one leg.
            _count = Math.Max(1, count);
        }

        public override float Duration => _node.Duration * _count;

        public override void Apply(float time)
        {
            float leg = _node.Duration;
            if (leg <= 0f)
            {
                // A leg with no duration goes straight to where the last leg ends: time 0 for an
                // even count, the leg time for an odd one.
                _node.Apply(_count % 2 == 0 ? 0f : leg);
                return;
            }

            // With leg 2 and count 3, time 6 gives 3, which is capped to 2. Local time 2 then ends
            // the last leg instead of starting a fourth.
            int index = Math.Min((int)(Math.Clamp(time, 0f, Duration) / leg), _count - 1);
            float local = Math.Clamp(time - index * leg, 0f, leg);
            // Odd legs run backwards, so an even count ends where it started.
            _node.Apply(index % 2 == 0 ? local : leg - local);
        }
    }
}
