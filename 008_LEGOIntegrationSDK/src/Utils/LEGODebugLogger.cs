/*
 * Gives SDK code one static logging call, plus an instance wrapper that forwards to it for code
 * that takes an ILEGODebugLogger.
 */
namespace LEGO.IntegrationSDK.Utils
{
    public static class LEGODebugLogger
    {
        public static void LegoDebug(LogCategory category, string message)
        {
        }
    }

    public class LEGODebugLoggerInstance : ILEGODebugLogger
    {
        public void LegoDebug(LogCategory category, string message)
        {
            LEGODebugLogger.LegoDebug(category, message);
        }
    }
}
