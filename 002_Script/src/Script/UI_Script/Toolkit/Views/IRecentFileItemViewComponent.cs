/*
 * View contract for a recent-file tile. RecentFileItemController reads this Data struct, fills in
 * PartCount and Thumbnail, and assigns it back.
 */
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A recently opened file: sample or not, and its part count.
    /// </summary>
    public interface IRecentFileItemViewComponent : IModelItemViewComponent<IRecentFileItemViewComponent.InitializationData>
    {
        public struct InitializationData : IEquatable<InitializationData>, IModelItemViewComponent<IRecentFileItemViewComponent.InitializationData>.IData
        {
            public string Name { get; set; }
            public Texture Thumbnail { get; set; }
            public bool IsSample { get; set; }
            public int PartCount { get; set; }

            public bool Equals(InitializationData other)
            {
                // All four fields take part, so writing back a new part count or thumbnail yields
                // unequal data. The texture is compared as an object, not by its pixels.
                return Equals(Name, other.Name) && Equals(Thumbnail, other.Thumbnail) && Equals(IsSample, other.IsSample) && Equals(PartCount, other.PartCount);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Hashes the same four fields that Equals compares.
                return HashCode.Combine(Name, Thumbnail, IsSample, PartCount);
            }
        }
    }
}
