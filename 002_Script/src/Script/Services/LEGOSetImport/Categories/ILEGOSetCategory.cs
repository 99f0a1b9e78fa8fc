using Cysharp.Threading.Tasks;

namespace Script.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// A list of sets by name, some only for a signed-in user.
    /// </summary>
    public interface ILEGOSetCategory
    {
        string Name { get; }

        bool RequiresLogin { get; }

        UniTask<LEGOSetQueryResult> GetSetsAsync(int page, int pageSize, LEGOSetQueryParameters param);
    }
}
