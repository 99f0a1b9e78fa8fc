using Studio.DataModel.Info;

namespace Script.FeatureManagement
{
    /// <summary>
    /// Which optional features this build of the program turns on.
    /// </summary>
    public interface IFeatureFlags
    {
        bool GetFlag(OptionalFeature feature);
    }
}
