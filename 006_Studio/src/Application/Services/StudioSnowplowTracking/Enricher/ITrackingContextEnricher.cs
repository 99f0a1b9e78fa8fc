using System.Collections.Generic;
using Studio.Snowplow.Tracking;

namespace Studio.Application.Services.StudioSnowplowTracking.Enricher
{
    /// <summary>
    /// Adds contexts to each tracked event.
    /// </summary>
    public interface ITrackingContextEnricher
    {
        List<ITrackingContext> GetAdditionalContexts(ITrackingContext trackedContext);
    }
}
