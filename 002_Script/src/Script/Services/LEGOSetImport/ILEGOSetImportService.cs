using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport.Categories;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// Imports a LEGO set into the editor, as parts or as a palette.
    /// </summary>
    public interface ILEGOSetImportService
    {
        UniTask<List<ILEGOSetImportMethod>> GetImportMethodsAsync(LEGOSetQueryResultItem setInfo);

        /// <summary>
        /// False when the user cancelled; confirmCallback runs once the user has confirmed, before the parts are placed.
        /// </summary>
        UniTask<bool> ImportInteractivelyAsync(LEGOSetQueryResultItem setInfo, ILEGOSetImportMethod importMethod,
            LEGOSetPartOutOptions? setPartOutOptions = null, Func<UniTask> confirmCallback = null);
    }
}
