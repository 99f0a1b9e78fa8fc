// Stand-in for UnityEngine.UIElements.TrickleDown: whether a callback runs on the way down or on the way up.
namespace UnityEngine.UIElements
{
    public enum TrickleDown
    {
        NoTrickleDown = 0,
        TrickleDown = 1
    }
}
