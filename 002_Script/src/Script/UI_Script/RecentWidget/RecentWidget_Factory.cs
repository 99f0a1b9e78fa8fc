using Zenject;

namespace Script.UI_Script.RecentWidget
{
    /// <summary>
    /// Opens the recent-parts window.
    /// </summary>
    public class RecentWidget_Factory : PlaceholderFactory<global::RecentWidget>
    {
    }
}
