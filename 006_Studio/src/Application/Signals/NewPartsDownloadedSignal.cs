namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired when a new-parts update has been downloaded and unpacked.
    /// </summary>
    public class NewPartsDownloadedSignal
    {
    }
}
