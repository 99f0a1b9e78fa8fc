namespace Script.Services.Info
{
    /// <summary>
    /// An ID made anew each time the program starts.
    /// </summary>
    public interface IAppLaunchIDService
    {
        string CurrentAppLaunchID { get; }
    }
}
