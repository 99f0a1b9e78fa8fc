/*
 * Runs several tween nodes side by side. Each node receives the same elapsed time, and the group
 * lasts as long as its longest member.
 */
using System.Collections.Generic;
using System.Linq;

namespace Studio.UI.Animation
{
    internal sealed class ConcurrentTweenNode : TweenNode
    {
        private readonly IReadOnlyList<TweenNode> _nodes;

        public ConcurrentTweenNode(IReadOnlyList<TweenNode> nodes)
        {
            _nodes = nodes;
        }

        /// <summary>
        /// An empty group lasts zero here, since Max throws on an empty sequence.
        /// </summary>
        public override float Duration => _nodes.Count == 0 ? 0f : _nodes.Max(n => n.Duration);

        public override void Apply(float time)
        {
            foreach (var node in _nodes)
            {
                node.Apply(time);
            }
        }
    }
}
