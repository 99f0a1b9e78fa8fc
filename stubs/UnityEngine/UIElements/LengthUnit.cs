// Stand-in for UnityEngine.UIElements.LengthUnit.
namespace UnityEngine.UIElements
{
    public enum LengthUnit
    {
        Pixel,
        Percent
    }
}
