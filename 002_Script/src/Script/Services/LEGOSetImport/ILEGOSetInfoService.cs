/*
 * Declares cancellable lookups of a set's images, building instruction files, and physical info
 * for many sets in one call. It also declares two synchronous operations on an inventory under
 * given options: flattening it into part entries, and counting the flattened parts.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Studio.LEGOAPI.Models;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// A set's images, box size and weight, instructions, and its inventory flattened to parts.
    /// </summary>
    public interface ILEGOSetInfoService
    {
        UniTask<LEGOSetImages> GetSetImagesAsync(string setNumber, CancellationToken cancellationToken);

        UniTask<LEGOSetPhysicalInfo[]> GetSetPhysicalInfoAsync(string[] setNumbers, CancellationToken cancellationToken);

        UniTask<IReadOnlyList<BuildingInstructionFile>> GetBuildingInstructionsAsync(string setNumber, CancellationToken cancellationToken);

        IReadOnlyList<LEGOSetPartInfo> FlattenInventory(InventoryItem inventory, LEGOSetPartOutOptions options);

        int GetFlattenedPartCountForInventory(InventoryItem inventory, LEGOSetPartOutOptions options);
    }
}
