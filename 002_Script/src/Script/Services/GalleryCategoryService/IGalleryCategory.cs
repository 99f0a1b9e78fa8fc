using System.Threading;
using Cysharp.Threading.Tasks;

namespace Script.Services.GalleryCategoryService
{
    /// <summary>
    /// A category of the gallery, by name.
    /// </summary>
    public interface IGalleryCategory
    {
        string Name { get; }

        UniTask<GalleryCategoryQueryResult> GetModelsAsync(int page, int pageSize, GalleryModelQueryParameters parameters,
            CancellationToken cancellationToken = default);
    }
}
