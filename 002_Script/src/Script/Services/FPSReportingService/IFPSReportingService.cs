/*
 * Lets callers attach a temporary context object to FPS reporting.
 */
namespace Script.Services.FPSReportingService
{
    public interface IFPSReportingService
    {
        void SetTemporaryContext(object context);
    }
}
