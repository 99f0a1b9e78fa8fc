using System.Collections.Generic;
using Studio.DataModel.Info;

namespace Script.FeatureManagement
{
    /// <summary>
    /// A fixed set of turned-on features, given by the installer.
    /// </summary>
    public class FeatureFlags : IFeatureFlags
    {
        private readonly HashSet<OptionalFeature> _enabledFeatures;

        public FeatureFlags(IEnumerable<OptionalFeature> enabledFeatures)
        {
            _enabledFeatures = new HashSet<OptionalFeature>(enabledFeatures);
        }

        public bool GetFlag(OptionalFeature feature)
        {
            return _enabledFeatures.Contains(feature);
        }
    }
}
