// Stand-in for the engine's UnityEngine.Experimental.Rendering.DefaultFormat: the platform's default texture formats.
namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat
    {
        LDR,
        HDR,
    }
}
