using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The backend's content: the external links for a locale.
    /// </summary>
    public interface IContentAPI
    {
        UniTask<APIResponse<ExternalLinksResponseDTO>> GetExternalLinksAsync(string locale, CancellationToken cancellationToken = default);
    }
}
