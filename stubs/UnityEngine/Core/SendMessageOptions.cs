// Stand-in for the engine's SendMessageOptions: whether a message without receiver logs an error.
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
