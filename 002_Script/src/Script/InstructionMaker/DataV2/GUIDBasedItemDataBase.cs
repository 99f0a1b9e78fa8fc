/*
 * Gives each instance a new GUID at construction, which subclasses can replace.
 */
using System;

namespace Script.InstructionMaker.DataV2
{
    public class GUIDBasedItemDataBase : IGUIDBasedItemData
    {
        public Guid GUID { get; protected set; } = Guid.NewGuid();
    }
}
