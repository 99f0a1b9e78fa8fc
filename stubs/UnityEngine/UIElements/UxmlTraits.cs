// Stand-in for UnityEngine.UIElements.UxmlTraits: the attributes an element reads from UXML (none here).
namespace UnityEngine.UIElements
{
    public abstract class UxmlTraits
    {
    }
}
