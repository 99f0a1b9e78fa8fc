// Stand-in for UnityEngine.UIElements.RadioButtonGroup: one radio button per choice; value is the index of the
// checked one (-1 for none).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class RadioButtonGroup : BaseField<int>
    {
        List<string> _choices = new List<string>();
        bool _updating;

        public RadioButtonGroup() : this(null)
        {
        }

        public RadioButtonGroup(string label, List<string> radioButtonChoices = null) : base(label)
        {
            SetValueWithoutNotify(-1);
            choices = radioButtonChoices;
        }

        public IEnumerable<string> choices
        {
            get => _choices;
            set
            {
                _choices = value == null ? new List<string>() : new List<string>(value);
                foreach (var old in this.Query<RadioButton>().ToList())
                {
                    if (old.parent == this)
                    {
                        old.RemoveFromHierarchy();
                    }
                }
                foreach (var choice in _choices)
                {
                    Add(new RadioButton { text = choice });
                }
                CheckButtons();
            }
        }

        List<RadioButton> Buttons
        {
            get
            {
                var list = this.Query<RadioButton>().ToList();
                list.RemoveAll(b => b.Group != this);
                return list;
            }
        }

        public override void SetValueWithoutNotify(int newValue)
        {
            base.SetValueWithoutNotify(newValue);
            CheckButtons();
        }

        void CheckButtons()
        {
            if (_updating)
            {
                return;
            }
            _updating = true;
            var buttons = Buttons;
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetValueWithoutNotify(i == value);
            }
            _updating = false;
        }

        internal void UpdateValueFromButtons()
        {
            if (_updating)
            {
                return;
            }
            _updating = true;
            value = Buttons.FindIndex(b => b.value);
            _updating = false;
        }
    }
}
