// Stand-in for UnityEngine.UIElements.UxmlFactory: makes an element named in UXML with its parameterless constructor.
namespace UnityEngine.UIElements
{
    public class UxmlFactory<TCreatedType, TTraits> where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new()
    {
        public VisualElement Create() => new TCreatedType();
    }
}
