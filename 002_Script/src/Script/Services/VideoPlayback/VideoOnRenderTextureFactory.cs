/*
 * Creates VideoOnRenderTexture instances from a clip or a URL. Both paths build a new GameObject
 * with a VideoPlayer that targets a fresh RenderTexture sized from the settings, then set the
 * source. The player and its texture are handed to the wrapper, whose Dispose destroys both.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Script.Services.VideoPlayback
{
    public class VideoOnRenderTextureFactory: IPlayingVideoFactory<RenderTexture>
    {
        public IPlayingVideo<RenderTexture> CreateFromClip(VideoClip videoClip, VideoPlaybackSettings playbackSettings)
        {
            var videoPlayer = CreateVideoPlayer(videoClip.name, playbackSettings);
            videoPlayer.clip = videoClip;
            return new VideoOnRenderTexture(videoPlayer, videoPlayer.targetTexture);
        }

        public IPlayingVideo<RenderTexture> CreateFromURL(string videoURL, VideoPlaybackSettings playbackSettings)
        {
            var videoPlayer = CreateVideoPlayer(videoURL, playbackSettings);
            videoPlayer.url = videoURL;
            return new VideoOnRenderTexture(videoPlayer, videoPlayer.targetTexture);
        }

        private static VideoPlayer CreateVideoPlayer(string name, VideoPlaybackSettings settings)
        {
            // A depth of 0 gives no depth buffer; the texture serves only as the video's output
            // target.
            var renderTexture = new RenderTexture(settings.Width, settings.Height, 0);
            // The GameObject is named after the clip name or the full URL.
            var videoPlayer = new GameObject { name = "VideoPlayer-" + name }.AddComponent<VideoPlayer>();
            videoPlayer.isLooping = settings.IsLooping;
            videoPlayer.playOnAwake = settings.PlayOnAwake;
            videoPlayer.waitForFirstFrame = true;
            videoPlayer.targetTexture = renderTexture;

            // With auto-play off the player is stopped explicitly. The clip or URL is assigned by
            // the caller only after this returns.
            if (!settings.PlayOnAwake)
            {
                videoPlayer.Stop();
            }

            return videoPlayer;
        }
    }
}
