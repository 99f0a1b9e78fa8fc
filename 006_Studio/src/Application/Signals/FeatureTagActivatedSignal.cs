using Studio.Application.RuntimeInfo.DataTypes;

namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired when the user uses a tagged feature.
    /// </summary>
    public class FeatureTagActivatedSignal
    {
        public FeatureTagActivatedSignal(StudioFeatureTag featureTag)
        {
            FeatureTag = featureTag;
        }

        public StudioFeatureTag FeatureTag { get; }
    }
}
