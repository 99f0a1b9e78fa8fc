// Stand-in for UnityEngine.UIElements.IResolvedStyle: the style values in effect (here: the inline values or defaults).
namespace UnityEngine.UIElements
{
    public interface IResolvedStyle
    {
        DisplayStyle display { get; }

        Background backgroundImage { get; }

        Color backgroundColor { get; }

        float width { get; }

        float height { get; }

        float opacity { get; }

        Scale scale { get; }
    }
}
