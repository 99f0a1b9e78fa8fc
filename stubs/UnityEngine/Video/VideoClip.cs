// Stand-in for UnityEngine.Video.VideoClip: a video asset, by name.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }
}
