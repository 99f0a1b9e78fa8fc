// Stand-in for the engine's QualitySettings: the chosen quality level as data; nothing is rendered.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int s_Level;

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index)
        {
            s_Level = index;
        }
    }
}
