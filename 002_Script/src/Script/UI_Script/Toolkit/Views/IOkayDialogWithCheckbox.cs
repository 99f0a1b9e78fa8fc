/*
 * Declares the checkbox variant of the okay dialog. InitializationData sets the texts and the
 * starting checkbox state, SubmitData reports whether Okay was chosen together with the final
 * checkbox state, and the Zenject factory builds the dialog from InitializationData.
 */
namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// An okay dialog with a checkbox, whose result holds the checkbox value too.
    /// </summary>
    public interface IOkayDialogWithCheckbox : IOkayDialog<IOkayDialogWithCheckbox.SubmitData>
    {
        public struct InitializationData : IOkayDialogInitializationData
        {
            public string Title { get; set; }

            public string Content { get; set; }

            public string OkayButtonText { get; set; }

            public string CheckboxText { get; set; }

            public bool IsChecked { get; set; }
        }

        public struct SubmitData
        {
            public bool IsOkay { get; set; }

            public bool IsChecked { get; set; }
        }

        public class Factory : Zenject.PlaceholderFactory<InitializationData, IOkayDialogWithCheckbox>
        {
        }
    }
}
