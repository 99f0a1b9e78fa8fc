using System.Collections.Generic;

namespace Studio.UI.Animation
{
    /// <summary>
    /// Builds a tween from parts that run at the same time or back and forth.
    /// </summary>
    public struct TweenBuilder
    {
        internal TweenNode Node { get; }

        internal TweenBuilder(TweenNode node)
        {
            Node = node;
        }

        public static TweenBuilder Empty => default;

        /// <summary>
        /// A tween that runs this one and the other at the same time.
        /// </summary>
        public TweenBuilder AddConcurrent(ref TweenBuilder other)
        {
            if (Node == null)
            {
                return other;
            }
            if (other.Node == null)
            {
                return this;
            }

            return new TweenBuilder(new ConcurrentTweenNode(new List<TweenNode> { Node, other.Node }));
        }

        /// <summary>
        /// A tween that runs this one count times, every second time backwards.
        /// </summary>
        public TweenBuilder PingPong(int count)
        {
            return Node == null ? this : new TweenBuilder(new PingPongTweenNode(Node, count));
        }

        public TweenPlayback Play(ITweenRunner runner)
        {
            return new TweenPlayback(Node, runner);
        }
    }
}
