using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// Opens a yes/no question with a Learn More link.
    /// </summary>
    public class YesNoLearnMoreDialog_Factory : PlaceholderFactory<YesNoDialogInitializationData, YesNoLearnMoreDialog>
    {
    }
}
