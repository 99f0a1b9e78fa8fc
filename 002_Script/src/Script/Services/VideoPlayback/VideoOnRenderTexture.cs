/*
 * Wraps a Unity VideoPlayer that renders into its own RenderTexture. It exposes that texture as
 * output and offers a wait for preparation, play and stop. Disposal destroys both the texture and
 * the player's GameObject.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Video;

namespace Script.Services.VideoPlayback
{
    public class VideoOnRenderTexture: IPlayingVideo<RenderTexture>, IDisposable
    {
        private readonly VideoPlayer _videoPlayer;
        private readonly RenderTexture _renderTexture;

        public RenderTexture Output { get; }

        public VideoOnRenderTexture(VideoPlayer videoPlayer, RenderTexture renderTexture)
        {
            _videoPlayer = videoPlayer;
            _renderTexture = renderTexture;
            Output = _renderTexture;
        }

        public UniTask WaitUntilReady()
        {
            if (_videoPlayer.isPrepared)
            {
                return UniTask.CompletedTask;
            }

            var tcs = new UniTaskCompletionSource();
            // If the player is not yet prepared, the task completes on the next prepareCompleted
            // event; this method does not start preparation itself.
            _videoPlayer.prepareCompleted += _ => tcs.TrySetResult();
            return tcs.Task;
        }

        public void Play() => _videoPlayer.Play();

        public void Stop() => _videoPlayer.Stop();

        public void Dispose()
        {
            _videoPlayer.Stop();
            // The target is cleared before the texture is destroyed, so the player no longer
            // references it.
            _videoPlayer.targetTexture = null;
            UnityEngine.Object.Destroy(_renderTexture);
            UnityEngine.Object.Destroy(_videoPlayer.gameObject);
        }
    }
}
