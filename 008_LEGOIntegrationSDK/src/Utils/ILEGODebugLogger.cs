/*
 * Defines a debug-logging contract that takes a category (None, Error, Warning or Info) and a
 * message.
 */
namespace LEGO.IntegrationSDK.Utils
{
    public interface ILEGODebugLogger
    {
        void LegoDebug(LogCategory category, string message);
    }
    
    public enum LogCategory
    {
        None,
        Error,
        Warning,
        Info,
    }
}
