using Studio.Common.Path;
using UnityEngine;

namespace Studio.Startup.Utility
{
    /// <summary>
    /// Picks the partner tool's path in a PARTNER_TOOL build and the default path otherwise.
    /// </summary>
    public class PartnerToolCompilerFlagPathSelector : DynamicPathBase
    {
        [SerializeField]
        private DynamicPathBase _defaultPath;

        [SerializeField]
        private DynamicPathBase _partnerToolPath;

        public override string Path
        {
            get
            {
#if PARTNER_TOOL
                return _partnerToolPath.Path;
#else
                return _defaultPath.Path;
#endif
            }
        }
    }
}
