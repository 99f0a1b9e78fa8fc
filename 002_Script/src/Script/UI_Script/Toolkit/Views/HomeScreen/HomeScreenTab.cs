namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// The home screen's tabs; the details tabs have no tab button.
    /// </summary>
    public enum HomeScreenTab
    {
        Home,
        Gallery,
        MyStudioAndMyLikes,
        ModelDetails,
        LEGOSetDetails,
        LEGOSets
    }
}
