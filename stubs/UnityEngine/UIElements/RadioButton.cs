// Stand-in for UnityEngine.UIElements.RadioButton: a click checks it and unchecks the others of its group (the
// nearest RadioButtonGroup or GroupBox above it).
namespace UnityEngine.UIElements
{
    public class RadioButton : BaseField<bool>
    {
        public RadioButton() : this(null)
        {
        }

        public RadioButton(string label) : base(label)
        {
        }

        /// <summary>
        /// Only stored; Unity shows this text beside the check mark.
        /// </summary>
        public string text { get; set; }

        public override bool value
        {
            get => base.value;
            set
            {
                base.value = value;
                if (value)
                {
                    UncheckOthers();
                }
            }
        }

        void UncheckOthers()
        {
            var group = Group;
            // Without a group above it, a button unchecks nothing here; Unity groups such buttons
            // per panel.
            if (group == null)
            {
                return;
            }
            foreach (var other in group.Query<RadioButton>().ToList())
            {
                if (other != this && other.Group == group)
                {
                    other.value = false;
                }
            }
            if (group is RadioButtonGroup radioGroup)
            {
                radioGroup.UpdateValueFromButtons();
            }
        }

        internal VisualElement Group
        {
            get
            {
                for (var p = parent; p != null; p = p.parent)
                {
                    if (p is RadioButtonGroup || p is GroupBox)
                    {
                        return p;
                    }
                }
                return null;
            }
        }

        protected override void ExecuteDefaultActionAtTarget(EventBase evt)
        {
            base.ExecuteDefaultActionAtTarget(evt);
            if ((evt is ClickEvent || evt is NavigationSubmitEvent) && enabledInHierarchy)
            {
                value = true;
            }
        }
    }
}
