using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IMyInventoryAPI over the backend's inventory route, sent with the signed-in user's token.
    /// </summary>
    public class MyInventoryAPI : BFFApiClient, IMyInventoryAPI
    {
        public MyInventoryAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<MyPartsResponseDTO>> GetMyPartsAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync<MyPartsResponseDTO>(HttpMethod.Get, "inventory/parts", null, true, cancellationToken);
        }
    }
}
