/*
 * View contract for one set tile, whose data struct is compared by value.
 */
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A set: its image and part count (negative while loading).
    /// </summary>
    public interface ILEGOSetItemViewComponent : IModelItemViewComponent<ILEGOSetItemViewComponent.InitializationData>
    {
        public struct InitializationData : IEquatable<InitializationData>, IModelItemViewComponent<ILEGOSetItemViewComponent.InitializationData>.IData
        {
            public string Name { get; set; }
            public Texture Thumbnail { get; set; }
            public int PartCount { get; set; }

            public bool Equals(InitializationData other)
            {
                // PartCount takes part in equality, so a count that changes from a negative
                // loading value to, say, 250 makes the new data unequal to the old.
                return Equals(Name, other.Name) && Equals(Thumbnail, other.Thumbnail) && Equals(PartCount, other.PartCount);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // The hash covers the same three fields as Equals.
                return HashCode.Combine(Name, Thumbnail, PartCount);
            }
        }
    }
}
