using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Script.Services.LEGOSetImport
{
    public interface IPartReplacementService
    {
        /// <summary>
        /// One list of options for each missing part, in the same order.
        /// </summary>
        UniTask<PartReplacementList[]> GetPartReplacementOptionsAsync(IReadOnlyList<LEGOSetPartInfo> missingItems,
            CancellationToken cancellationToken);
    }
}
