namespace Script.Services.VideoPlayback
{
    /// <summary>
    /// The output size and the playback of a video.
    /// </summary>
    public struct VideoPlaybackSettings
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsLooping { get; set; }
        public bool PlayOnAwake { get; set; }
    }
}
