/*
 * Plays a tween node in two stages. It applies the start pose at once, then registers a per-frame
 * step with the runner. Each step adds the frame delta to the elapsed time and applies it until
 * the duration is reached. The completion source finishes when the node ends, or it is cancelled
 * at the next step after the token from UseCancellationToken fires. A null node completes at once
 * and never registers.
 */
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.UI.Animation
{
    /// <summary>
    /// A running tween; it stops where it is when its cancellation token fires.
    /// </summary>
    public class TweenPlayback
    {
        private readonly UniTaskCompletionSource _done = new UniTaskCompletionSource();
        private readonly TweenNode _node;
        private CancellationToken _token;
        private float _time;

        internal TweenPlayback(TweenNode node, ITweenRunner runner)
        {
            _node = node;
            if (_node == null)
            {
                _done.TrySetResult();
                return;
            }

            // The start pose is shown immediately, before the runner's first frame.
            _node.Apply(0f);
            runner.Run(Advance);
        }

        public UniTask Task => _done.Task;

        /// <summary>
        /// Only the last token given is watched. It is checked at the next step, so the node stays
        /// at its latest pose rather than jumping to the end.
        /// </summary>
        public UniTask UseCancellationToken(CancellationToken token)
        {
            _token = token;
            return _done.Task;
        }

        private bool Advance(float deltaTime)
        {
            if (_token.IsCancellationRequested)
            {
                _done.TrySetCanceled();
                return false;
            }

            _time += deltaTime;
            _node.Apply(_time);
            // The step that reaches or passes the duration still applies that time before
            // completing.
            if (_time < _node.Duration)
            {
                return true;
            }

            _done.TrySetResult();
            return false;
        }
    }
}
