using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport.Categories;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// The set lists: all, popular, wanted, the user's collection, and one for each theme.
    /// </summary>
    public interface ILEGOSetListService
    {
        UniTask WaitUntilInitializedAsync();

        ILEGOSetCategory AllSetsCategory { get; }
        ILEGOSetCategory PopularCategory { get; }
        ILEGOSetCategory WantedListCategory { get; }
        ILEGOSetCategory MyCollectionCategory { get; }
        IReadOnlyList<ILEGOSetCategory> ThemeCategories { get; }
    }
}
