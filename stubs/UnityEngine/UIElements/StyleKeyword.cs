// Stand-in for UnityEngine.UIElements.StyleKeyword: a style value that is a keyword instead of a value.
namespace UnityEngine.UIElements
{
    public enum StyleKeyword
    {
        Undefined,
        Null,
        Auto,
        None,
        Initial
    }
}
