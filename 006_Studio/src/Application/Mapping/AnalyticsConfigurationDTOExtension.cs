/*
 * Maps the backend's analytics and tracking configuration objects into the data model's
 * configuration types, one field at a time.
 */
using System.Linq;
using Studio.Application.Services.StudioSnowplowTracking;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class AnalyticsConfigurationDTOExtension
    {
        /// <summary>
        /// A null event list becomes an empty list, so AnalyticsEventConfigurations is never null;
        /// each event keeps only its name and enabled flag.
        /// </summary>
        public static AnalyticsConfiguration MapToDataModel(this AnalyticsConfigurationDTO configuration)
        {
            return new AnalyticsConfiguration
            {
                IsEnabled = configuration.IsEnabled,
                ClientIpAddress = configuration.ClientIpAddress,
                AnalyticsEventConfigurations = (configuration.Events ?? new System.Collections.Generic.List<AnalyticsEventConfigurationDTO>())
                    .Select(e => new AnalyticsEventConfiguration { Name = e.Name, IsEnabled = e.IsEnabled }).ToList()
            };
        }

        /// <summary>
        /// Passes the namespace, application id and collector endpoint to the constructor in that
        /// order.
        /// </summary>
        public static SnowplowTrackerConfiguration MapToDataModel(this SnowplowTrackerConfigurationDTO configuration)
        {
            return new SnowplowTrackerConfiguration(configuration.ApplicationNamespace, configuration.ApplicationId,
                configuration.UnconsentedTrackingCollectorEndpoint);
        }

        public static LEGOCompliantTrackingConfiguration MapToDataModel(this LEGOCompliantTrackingConfigurationDTO configuration)
        {
            return new LEGOCompliantTrackingConfiguration(configuration.AllowedCountriesEndpoint);
        }
    }
}
