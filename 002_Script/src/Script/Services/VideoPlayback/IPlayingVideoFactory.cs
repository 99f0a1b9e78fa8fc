/*
 * Makes playing videos of type T from a video clip or from a URL, using the given playback
 * settings.
 */
using UnityEngine.Video;

namespace Script.Services.VideoPlayback
{
    public interface IPlayingVideoFactory<T>
    {
        IPlayingVideo<T> CreateFromClip(VideoClip videoClip, VideoPlaybackSettings playbackSettings);

        IPlayingVideo<T> CreateFromURL(string videoURL, VideoPlaybackSettings playbackSettings);
    }
}
