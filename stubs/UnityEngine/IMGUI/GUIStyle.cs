// Stand-in for the engine's IMGUI GUIStyle: how an IMGUI control looks (only its normal state's background).
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
}
