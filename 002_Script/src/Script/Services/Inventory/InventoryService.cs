/*
 * Fetches an item's inventory from the item info API. The item type is converted to the backend's
 * form first, and the reply is mapped to the data model. Any refused response throws rather than
 * returning null.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
using Studio.BFF.API;
using Studio.DataModel.BackendData;

namespace Script.Services.Inventory
{
    /// <summary>
    /// Inventories from the backend; an item the backend does not know throws.
    /// </summary>
    public class InventoryService : IInventoryService
    {
        private readonly IItemInfoAPI _itemInfoAPI;

        public InventoryService(IItemInfoAPI itemInfoAPI)
        {
            _itemInfoAPI = itemInfoAPI;
        }

        public async UniTask<InventoryItem> GetInventoryAsync(string itemNumber, ItemType itemType, CancellationToken cancellationToken = default)
        {
            var response = await _itemInfoAPI.GetInventoryAsync(itemType.ToBFFItemType(), itemNumber, cancellationToken);
            response.EnsureSuccessStatusCode();
            return response.Data.MapToDataModel();
        }
    }
}
