using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// Opens a yes/no question.
    /// </summary>
    public class YesNoDialogStyle2_Factory : PlaceholderFactory<YesNoDialogInitializationData, YesNoDialogStyle2>
    {
    }
}
