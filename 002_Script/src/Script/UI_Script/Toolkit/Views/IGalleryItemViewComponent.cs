/*
 * Controllers read and write a tile through the Data property inherited from IDataViewComponent
 * and subscribe to its two button events. GalleryItemViewComponent is an implementation that
 * redraws the tile on every Data assignment.
 */
using System;
using Studio.UI;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A gallery model: thumbnail, name, likes and whether the user likes it.
    /// </summary>
    public interface IGalleryItemViewComponent : IToolkitViewComponent, IDataViewComponent<IGalleryItemViewComponent.InitializationData>
    {
        public event Action LikeButtonPressed;

        public event Action ImageButtonPressed;

        public struct InitializationData : IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public int LikeCount { get; set; }
            public Texture2D Thumbnail { get; set; }
            public bool IsLikedByMe { get; set; }
            public bool IsDownloadable { get; set; }

            /// <summary>
            /// All five fields take part, so a change to any single one, such as LikeCount going
            /// from 3 to 4, makes the values unequal. The thumbnail is compared as an object, not
            /// by its pixels.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Equals(Name, other.Name) && Equals(LikeCount, other.LikeCount) && Equals(Thumbnail, other.Thumbnail) && Equals(IsLikedByMe, other.IsLikedByMe) && Equals(IsDownloadable, other.IsDownloadable);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Hashes the same five fields that Equals compares.
                return HashCode.Combine(Name, LikeCount, Thumbnail, IsLikedByMe, IsDownloadable);
            }
        }
    }
}
