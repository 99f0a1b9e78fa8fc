using System;
using System.Collections.Generic;
using Studio.Snowplow.Tracking;

namespace Studio.Application.Mapping.StudioSnowplowTracking
{
    /// <summary>
    /// Turns the program's signals of the listed types into tracked events.
    /// </summary>
    public interface ISignalToTrackingContextMapper
    {
        IEnumerable<Type> MappableSignals { get; }

        bool TryMap(object signal, out ITrackingContext trackingContext);
    }
}
