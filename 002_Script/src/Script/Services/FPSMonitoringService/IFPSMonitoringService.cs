/*
 * Signals the start and end of low-FPS periods through events and exposes the average FPS.
 */
using System;

namespace Script.Services.FPSMonitoringService
{
    public interface IFPSMonitoringService
    {
        public event Action<int, DateTime> LowFPSStartEvent;
        public event Action<int, DateTime> LowFPSEndEvent;
        public float AverageFPS { get; }    
    }
}
