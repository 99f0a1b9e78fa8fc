using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport.Categories;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// Sets to suggest on the home screen.
    /// </summary>
    public interface ILEGOSetSuggestionService
    {
        int TargetSuggestionCount { get; }

        UniTask<IReadOnlyList<LEGOSetQueryResultItem>> GetSuggestedLEGOSetsAsync(CancellationToken cancellationToken);
    }
}
