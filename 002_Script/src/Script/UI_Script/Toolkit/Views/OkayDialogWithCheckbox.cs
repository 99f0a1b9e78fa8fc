/*
 * Okay dialog with a checkbox whose label and starting value come from the data. Both okay and
 * close report the checkbox value at the moment of the click.
 */
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class OkayDialogWithCheckbox : OkayDialogBase<IOkayDialogWithCheckbox.InitializationData, IOkayDialogWithCheckbox.SubmitData>, IOkayDialogWithCheckbox
    {
        [VisualElementReference]
        public Toggle Checkbox { get; private set; }
        
        public OkayDialogWithCheckbox(IViewRoot viewRoot, IShadowRoot shadowRoot, IOkayDialogWithCheckbox.InitializationData data) : base(viewRoot, shadowRoot, data)
        {
        }

        protected override void SetupUI()
        {
            // Base setup runs first, so the title, content and okay button are filled before the
            // checkbox.
            base.SetupUI();

            Checkbox.text = Data.CheckboxText;
            Checkbox.value = Data.IsChecked;
        }

        protected override IOkayDialogWithCheckbox.SubmitData GetSubmitData(bool isOkay)
        {
            return new IOkayDialogWithCheckbox.SubmitData
            {
                IsOkay = isOkay,
                IsChecked = Checkbox.value
            };
        }
    }
}
