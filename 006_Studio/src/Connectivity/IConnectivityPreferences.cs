namespace Studio.Connectivity
{
    /// <summary>
    /// The user's snap-in choices for axles and axle pins.
    /// </summary>
    public interface IConnectivityPreferences
    {
        bool UseAxleSnapIn { get; }

        bool UseAxlePinSnapIn { get; }
    }
}
