using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport.Categories;
using Studio.DataModel.Info;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// One way to bring a set's parts into Studio; the import gives back the parts it could not bring in.
    /// </summary>
    public interface ILEGOSetImportMethod
    {
        string DisplayName { get; }

        UniTask<bool> CanImportSetAsync(LEGOSetQueryResultItem setNumber);

        UniTask<List<LEGOSetPartInfo>> ImportSetAsync(LEGOSetQueryResultItem info, IReadOnlyList<LEGOSetPartInfo> parts,
            Dictionary<string, LEGOSetPartInfo> replacementDict, CancellationToken cancellationToken, IProgress<BasicProgressData> progressUpdate = null);
    }
}
