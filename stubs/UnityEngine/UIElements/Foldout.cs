// Stand-in for UnityEngine.UIElements.Foldout: a titled container that is open (value true) or closed.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// The Foldout sends no ChangeEvent of its own here, since value only sets the inner toggle;
    /// UIElements sends one that targets the Foldout when its value changes.
    /// </summary>
    public class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        readonly Toggle _toggle = new Toggle { name = "unity-checkmark" };
        readonly VisualElement _content = new VisualElement { name = "unity-content" };

        public Foldout()
        {
            hierarchy.Add(_toggle);
            hierarchy.Add(_content);
            _toggle.SetValueWithoutNotify(true);
            _toggle.RegisterValueChangedCallback(e =>
            {
                _content.style.display = e.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            });
        }

        public override VisualElement contentContainer => _content;

        public string text
        {
            get => _toggle.text;
            set => _toggle.text = value;
        }

        public bool value
        {
            get => _toggle.value;
            set => _toggle.value = value;
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            _toggle.SetValueWithoutNotify(newValue);
            _content.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
