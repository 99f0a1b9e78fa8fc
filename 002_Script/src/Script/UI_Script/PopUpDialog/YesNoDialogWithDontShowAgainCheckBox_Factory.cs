using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// Opens a yes/no dialog with a "don't show again" check box.
    /// </summary>
    public class YesNoDialogWithDontShowAgainCheckBox_Factory : PlaceholderFactory<YesNoDialogInitializationData, YesNoDialogWithDontShowAgainCheckBox>
    {
    }
}
