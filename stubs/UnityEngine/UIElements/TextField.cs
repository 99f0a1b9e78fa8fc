// Stand-in for UnityEngine.UIElements.TextField: typing is setting value, which sends ChangeEvent<string>.
namespace UnityEngine.UIElements
{
    public class TextField : BaseField<string>
    {
        public TextField() : this(null)
        {
        }

        public TextField(string label) : base(label)
        {
            SetValueWithoutNotify(string.Empty);
        }

        public bool isDelayed { get; set; }

        public bool isPasswordField { get; set; }
    }
}
