// Stand-in for the engine's EventType: the kind of an IMGUI Event.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        KeyDown = 4,
    }
}
