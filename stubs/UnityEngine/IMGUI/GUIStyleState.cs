// Stand-in for the engine's IMGUI GUIStyleState: the look of a GUIStyle in one state.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }
}
