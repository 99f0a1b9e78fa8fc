// Stand-in for UnityEngine.UIElements.FlexDirection: the direction a container lays out its children.
namespace UnityEngine.UIElements
{
    public enum FlexDirection
    {
        Column,
        Row,
        ColumnReverse,
        RowReverse
    }
}
