// Stand-in for the engine's LayerMask: the engine's built-in layer names and their numbers.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_BuiltInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            return System.Array.IndexOf(s_BuiltInLayers, layerName);
        }
    }
}
