// Stand-in for UnityEngine.UIElements.Toggle: a click (or the submit key) flips the value if enabled.
namespace UnityEngine.UIElements
{
    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null)
        {
        }

        public Toggle(string label) : base(label)
        {
        }

        public string text { get; set; }

        protected override void ExecuteDefaultActionAtTarget(EventBase evt)
        {
            base.ExecuteDefaultActionAtTarget(evt);
            if ((evt is ClickEvent || evt is NavigationSubmitEvent) && enabledInHierarchy)
            {
                value = !value;
            }
        }
    }
}
