// Stand-in for the engine's RectTransform: a Transform of a UI element (no layout here).
namespace UnityEngine
{
    public class RectTransform : Transform
    {
    }
}
