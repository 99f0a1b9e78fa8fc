namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// Which overlay layer a pop-up dialog opens on.
    /// </summary>
    public enum PanelForOverlayT
    {
        PanelForOverlay,
        PanelForOverlayDepth1
    }
}
