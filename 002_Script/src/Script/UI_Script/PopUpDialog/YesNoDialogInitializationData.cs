namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// The texts of a yes/no pop-up dialog and where and how it is laid out.
    /// </summary>
    public class YesNoDialogInitializationData
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string YesText { get; set; }

        public string NoText { get; set; }

        public PanelForOverlayT PanelForOverlay { get; set; }

        public bool CenterAlign { get; set; }

        public int SpaceY { get; set; }
    }
}
