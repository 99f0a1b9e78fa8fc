// Stand-in for UnityEngine.Video.VideoPlayer: it decodes nothing; a player with a clip or a URL of a file
// that exists is prepared on the next frame after Play or Prepare (or its start, when it plays on awake).
// It is a MonoBehaviour here so that the stand-in player loop runs its Start and Update.
using System;

namespace UnityEngine.Video
{
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private bool _preparing;

        public event EventHandler prepareCompleted;

        public string url { get; set; }

        public VideoClip clip { get; set; }

        public bool isLooping { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool waitForFirstFrame { get; set; }

        public RenderTexture targetTexture { get; set; }

        public bool isPrepared { get; private set; }

        public bool isPlaying { get; private set; }

        public void Prepare()
        {
            _preparing = !isPrepared;
        }

        public void Play()
        {
            Prepare();
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        private void Start()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        private void Update()
        {
            if (!_preparing)
            {
                return;
            }

            _preparing = false;
            if (clip == null && !(Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile && System.IO.File.Exists(uri.LocalPath)))
            {
                Debug.LogError("VideoPlayer cannot play " + url);
                return;
            }

            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }
    }
}
