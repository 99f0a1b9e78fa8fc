using System;
using Cysharp.Threading.Tasks;

namespace PartnerTool.OfficialBricks
{
    /// <summary>
    /// Brings the installed official parts up to the server's version.
    /// </summary>
    public interface IOfficialPartsUpdater
    {
        /// <summary>
        /// Reports progress as (current, total, message).
        /// </summary>
        UniTask UpdateBricksAsync(Action<int, int, string> progressCallback);
    }
}
