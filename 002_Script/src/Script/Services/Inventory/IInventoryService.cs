using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Script.Services.Inventory
{
    /// <summary>
    /// What a set or minifigure holds, item by item, with the sub-items of each.
    /// </summary>
    public interface IInventoryService
    {
        UniTask<InventoryItem> GetInventoryAsync(string itemNumber, ItemType itemType, CancellationToken cancellationToken = default);
    }
}
