/*
 * Single-button dialog whose submitted value is just the flag: true from the okay button, false
 * from closing.
 */
using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    public class OkayDialog : OkayDialogBase<IOkayDialog.InitializationData, bool>, IOkayDialog
    {
        public OkayDialog(IViewRoot viewRoot, IShadowRoot shadowRoot, IOkayDialog.InitializationData data) : base(viewRoot, shadowRoot, data)
        {
        }
        
        protected override bool GetSubmitData(bool isOkay) => isOkay;
    }
}
