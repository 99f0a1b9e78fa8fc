/*
 * Names an analytics event and whether it is enabled.
 */
namespace Studio.DataModel.BackendData
{
    public class AnalyticsEventConfiguration
    {
        public string Name { get; set; }

        public bool IsEnabled { get; set; }
    }
}
