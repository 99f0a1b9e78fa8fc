// Stand-in for the engine's IMGUI GUI class: immediate-mode controls drawn from OnGUI. Nothing is drawn here.
namespace UnityEngine
{
    public class GUI
    {
        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
        }
    }
}
