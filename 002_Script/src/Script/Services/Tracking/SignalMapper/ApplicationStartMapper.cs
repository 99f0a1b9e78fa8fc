/*
 * Turns the application start signal into a start tracking event carrying the current Unity
 * platform name. Any other signal maps to null and returns false, so the tracking service skips
 * it.
 */
using System.Collections.Generic;
using System;
using Studio.Application.Mapping.StudioSnowplowTracking;
using Studio.Application.Signals;
using Studio.Snowplow.Tracking;
using Studio.Snowplow.Tracking.DataModels;
using UnityEngine;

namespace Script.Services.Tracking.SignalMapper
{
    public class ApplicationStartMapper : ISignalToTrackingContextMapper
    {
        public IEnumerable<Type> MappableSignals { get; } = new Type[]
        {
            typeof(ApplicationStartSignal)
        };

        public bool TryMap(object signal, out ITrackingContext trackingContext)
        {
            trackingContext = signal is ApplicationStartSignal ? new ApplicationStartEvent(Application.platform.ToString()) : null;
            return trackingContext != null;
        }
    }
}
