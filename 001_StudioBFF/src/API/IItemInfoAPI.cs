/*
 * Contract that ItemInfoAPI implements: two batch queries that each take one ItemIDsBatchQueryDTO
 * body, and an inventory lookup by item type and number.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The backend's item details (weight, colours), many items a call.
    /// </summary>
    public interface IItemInfoAPI
    {
        UniTask<APIResponse<ItemMetaInfoBatchResponseDTO>> PostBatchMetaInfoQueryAsync(ItemIDsBatchQueryDTO query, CancellationToken cancellationToken = default);

        UniTask<APIResponse<SimilarItemsBatchResponseDTO>> PostBatchSimilarItemsQueryAsync(ItemIDsBatchQueryDTO query, CancellationToken cancellationToken = default);

        /// <summary>
        /// itemNumber must not be null; ItemInfoAPI escapes it into the path.
        /// </summary>
        UniTask<APIResponse<InventoryItemDTO>> GetInventoryAsync(ItemTypeDTO itemType, string itemNumber, CancellationToken cancellationToken = default);
    }
}
