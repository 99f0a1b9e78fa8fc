namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// The inner tabs of the My Studio tab.
    /// </summary>
    public enum HomeScreenMyStudioAndMyLikesTab
    {
        MyStudio,
        MyLikes
    }
}
