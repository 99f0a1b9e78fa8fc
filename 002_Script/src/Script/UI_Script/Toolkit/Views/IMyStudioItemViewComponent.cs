/*
 * View contract for one of the user's model tiles, with a data struct that is compared by value.
 */
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// One of the user's own models: published or not, and when it last changed.
    /// </summary>
    public interface IMyStudioItemViewComponent : IModelItemViewComponent<IMyStudioItemViewComponent.InitializationData>
    {
        public struct InitializationData : IEquatable<InitializationData>, IModelItemViewComponent<IMyStudioItemViewComponent.InitializationData>.IData
        {
            public string Name { get; set; }
            public Texture Thumbnail { get; set; }
            public bool IsPublished { get; set; }
            public DateTime ModifiedDate { get; set; }

            public bool Equals(InitializationData other)
            {
                // ModifiedDate uses DateTime equality, which compares ticks and ignores Kind, so
                // the same tick counts as equal whether it is stored as UTC or as local time.
                return Equals(Name, other.Name) && Equals(Thumbnail, other.Thumbnail) && Equals(IsPublished, other.IsPublished) && Equals(ModifiedDate, other.ModifiedDate);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Hashes the same four fields that Equals compares.
                return HashCode.Combine(Name, Thumbnail, IsPublished, ModifiedDate);
            }
        }
    }
}
