/*
 * Keeps an access token that may be supplied directly or later through a completion source, and
 * lets callers wait until one is available. Both setters swap the pending source under a lock on
 * the instance and cancel the replaced one. SetAccessTokenOnDone copies a completed source's
 * result into AccessToken only if that source is still current. PrepareAuthorizationAsync awaits
 * whichever source is current and retries after cancellations.
 */
using Cysharp.Threading.Tasks;
using System.Net.Http;
using System.Threading.Tasks;
using System;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a set of configuration settings
    /// </summary>
    public class StudioBFFAPIConfigurationWithToken : StudioBFFAPIConfiguration, IStudioBFFAPIConfigurationWithToken
    {
        public override void SetAccessToken(string accessToken)
        {
            lock (this)
            {
                var cs = _accessTokenCompletionSource;

                _accessTokenCompletionSource = null;
                AccessToken = accessToken;

                // The old source is canceled only after the fields are updated, so a waiter woken
                // by the cancellation finds the new token.
                cs?.TrySetCanceled();
            }
        }

        public void SetAccessTokenCompletionSource(UniTaskCompletionSource<string> taskCompletionSource)
        {
            lock (this)
            {
                var cs = _accessTokenCompletionSource;

                // The old token is cleared so callers wait for the new source instead of using a
                // stale token.
                AccessToken = null;
                _accessTokenCompletionSource = taskCompletionSource ??
                    throw new ArgumentNullException(nameof(taskCompletionSource));
                SetAccessTokenOnDone(taskCompletionSource).Forget();

                cs?.TrySetCanceled();
            }
        }

        private async UniTask SetAccessTokenOnDone(UniTaskCompletionSource<string> source)
        {
            var accessToken = await source.Task;

            lock (this)
            {
                // Identity check discards results from a source that was replaced before it
                // completed.
                if (source != _accessTokenCompletionSource)
                    return;

                AccessToken = accessToken;
            }
        }

        private UniTaskCompletionSource<string> _accessTokenCompletionSource = new UniTaskCompletionSource<string>();

        public override async UniTask PrepareAuthorizationAsync()
        {
            UniTaskCompletionSource<string> tcs = null;

            while (true)
            {
                lock (this)
                {
                    if (_accessTokenCompletionSource == null && string.IsNullOrEmpty(AccessToken))
                        throw new InvalidOperationException("Access token completion source is not set.");

                    // Exits when a token was set directly, or when the same source is seen twice.
                    // For example, source A is awaited and completes, and the next pass finds tcs
                    // still equal to A. If A was canceled by a switch to B, tcs becomes B and the
                    // loop waits again.
                    if (tcs == _accessTokenCompletionSource || _accessTokenCompletionSource == null)
                        break;

                    tcs = _accessTokenCompletionSource;
                }

                try
                {
                    await tcs.Task;
                }
                catch (OperationCanceledException)
                {
                    // Catch a cancelation exception, and retry.
                    // In case cancelation occurs, new token completion source must be provided via either SetAccessToken or SetAccessTokenCompletionSource methods.
                    // Otherwise task is not completed.
                }
            }
        }
    }
}
