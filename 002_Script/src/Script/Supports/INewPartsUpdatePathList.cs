using System.Collections.Generic;

namespace Script.Supports
{
    /// <summary>
    /// The numbered new-parts update folders, oldest first.
    /// </summary>
    public interface INewPartsUpdatePathList
    {
        bool HasUpdatesDirectory { get; }

        List<string> GetSortedNewPartsSubFolders();
    }
}
