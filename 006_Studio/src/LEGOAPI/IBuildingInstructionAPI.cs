using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.LEGOAPI.Models;

namespace Studio.LEGOAPI
{
    /// <summary>
    /// The building instruction booklets of sets.
    /// </summary>
    public interface IBuildingInstructionAPI
    {
        /// <summary>
        /// The booklets of the set with this id (the set number without its variant); none for an
        /// unknown set.
        /// </summary>
        UniTask<IReadOnlyList<BuildingInstructionFile>> GetBuildingInstructionFileInfo(string setId);
    }
}
