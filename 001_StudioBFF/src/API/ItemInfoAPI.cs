/*
 * Posts batches of item IDs to get item details or similar items, and reads one item's inventory.
 * Each is an authorized call through BFFApiClient.SendAsync.
 */
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IItemInfoAPI over the backend's item routes, sent with the access token.
    /// </summary>
    public class ItemInfoAPI : BFFApiClient, IItemInfoAPI
    {
        public ItemInfoAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<ItemMetaInfoBatchResponseDTO>> PostBatchMetaInfoQueryAsync(ItemIDsBatchQueryDTO query, CancellationToken cancellationToken = default)
        {
            // The whole query DTO becomes the JSON body, so one request covers every ID it holds.
            return SendAsync<ItemMetaInfoBatchResponseDTO>(HttpMethod.Post, "items/meta/batch", query, true, cancellationToken);
        }

        public UniTask<APIResponse<SimilarItemsBatchResponseDTO>> PostBatchSimilarItemsQueryAsync(ItemIDsBatchQueryDTO query, CancellationToken cancellationToken = default)
        {
            return SendAsync<SimilarItemsBatchResponseDTO>(HttpMethod.Post, "items/similar/batch", query, true, cancellationToken);
        }

        public UniTask<APIResponse<InventoryItemDTO>> GetInventoryAsync(ItemTypeDTO itemType, string itemNumber, CancellationToken cancellationToken = default)
        {
            // The type segment is the enum member name upper-cased with invariant culture, so the
            // device culture never changes its letters. itemNumber is escaped, and a null one
            // throws ArgumentNullException before any request is made.
            return SendAsync<InventoryItemDTO>(HttpMethod.Get, $"items/{itemType.ToString().ToUpperInvariant()}/{System.Uri.EscapeDataString(itemNumber)}/inventory", null, true, cancellationToken);
        }
    }
}
