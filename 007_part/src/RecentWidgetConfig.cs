/// <summary>
/// Where the recent-parts window stands and how big it is, kept with the other preferences. Until
/// the window was first placed, IsNeedToAdjustPos asks it to dock under the toolbar; the default
/// size holds three by two cells with the window's frame and title.
/// </summary>
public class RecentWidgetConfig
{
    public int PosX { get; set; }

    public int PosY { get; set; }

    public int Width { get; set; } = 262;

    public int Height { get; set; } = 222;

    public bool IsHide { get; set; }

    public bool IsNeedToAdjustPos { get; set; } = true;
}
