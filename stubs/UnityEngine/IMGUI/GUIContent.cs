// Stand-in for the engine's IMGUI GUIContent: the text or image an IMGUI control shows.
namespace UnityEngine
{
    public class GUIContent
    {
        public static GUIContent none { get; } = new GUIContent();
    }
}
