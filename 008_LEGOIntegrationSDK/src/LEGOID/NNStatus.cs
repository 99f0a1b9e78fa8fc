/*
 * Four states: in progress, rejected, completed, or unknown.
 */
namespace LEGO.IntegrationSDK.LEGOID
{
    public enum NNStatus
    {
        IN_PROGRESS, REJECTED, COMPLETED, UNKNOWN
    }
}
