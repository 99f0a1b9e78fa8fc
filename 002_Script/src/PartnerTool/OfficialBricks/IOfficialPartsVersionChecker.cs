using System;

namespace PartnerTool.OfficialBricks
{
    /// <summary>
    /// When the installed official parts were last updated.
    /// </summary>
    public interface IOfficialPartsVersionChecker
    {
        DateTime GetLastUpdateTimeUtc();

        void UpdateLastUpdateTime();
    }
}
