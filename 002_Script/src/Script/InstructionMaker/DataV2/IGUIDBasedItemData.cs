using System;

namespace Script.InstructionMaker.DataV2
{
    /// <summary>
    /// An instruction item that other items refer to by its GUID.
    /// </summary>
    public interface IGUIDBasedItemData
    {
        Guid GUID { get; }
    }
}
