using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The backend's analytics switch, its per-event switches and the caller's address as it saw it.
    /// </summary>
    public class AnalyticsConfiguration
    {
        public bool IsEnabled { get; set; }

        public string ClientIpAddress { get; set; }

        public List<AnalyticsEventConfiguration> AnalyticsEventConfigurations { get; set; } = new List<AnalyticsEventConfiguration>();
    }
}
