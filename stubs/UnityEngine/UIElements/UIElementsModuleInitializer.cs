// Stand-in machinery (no engine counterpart): lets Resources.Load find VisualTreeAssets in .uxml files.
using System.Runtime.CompilerServices;

namespace UnityEngine.UIElements
{
    internal static class UIElementsModuleInitializer
    {
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void RegisterVisualTreeAssetLoader()
        {
            Resources.RegisterLoader(typeof(VisualTreeAsset), VisualTreeAsset.LoadFromFileStandIn);
        }
    }
}
