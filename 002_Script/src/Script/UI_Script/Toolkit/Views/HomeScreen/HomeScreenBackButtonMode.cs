namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// What the back button does: nothing (the welcome text shows instead), close the screen, or go back to the last main tab.
    /// </summary>
    public enum HomeScreenBackButtonMode
    {
        None,
        CloseScreen,
        LastTab
    }
}
