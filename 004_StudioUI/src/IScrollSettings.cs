namespace Studio.UI
{
    /// <summary>
    /// How far one mouse-wheel step scrolls the views' scroll views.
    /// </summary>
    public interface IScrollSettings
    {
        float ScrollSpeed { get; }
    }
}
