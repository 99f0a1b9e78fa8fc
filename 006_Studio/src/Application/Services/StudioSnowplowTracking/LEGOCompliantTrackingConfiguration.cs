namespace Studio.Application.Services.StudioSnowplowTracking
{
    /// <summary>
    /// Where the list of countries that allow tracking is read.
    /// </summary>
    public class LEGOCompliantTrackingConfiguration
    {
        public LEGOCompliantTrackingConfiguration(string allowedCountriesEndpoint)
        {
            AllowedCountriesEndpoint = allowedCountriesEndpoint;
        }

        public string AllowedCountriesEndpoint { get; }
    }
}
