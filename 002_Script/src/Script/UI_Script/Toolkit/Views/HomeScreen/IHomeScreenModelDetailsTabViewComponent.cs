/*
 * Contract for the model details tab. It exposes an image slide show and a web content component
 * for the description, and raises events for the import and like buttons. The model's figures are
 * set as a single InitializationData value with field-by-field equality. IsMyCreation sits outside
 * that value, so changing it does not change Data's equality.
 */
using System;
using Studio.UI.Components;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenModelDetailsTabViewComponent
    {
        public ISlideShowViewComponent<ImageSlideData> ModelImageSlideShow { get; }
        public IWebContentViewComponent ModelDescription { get; }

        public InitializationData Data { get; set; }
        public bool IsMyCreation { get; set; }

        public event Action ImportButtonPressed;
        public event Action LikeButtonPressed;

        public struct InitializationData : IEquatable<InitializationData>
        {
            public string ModelName { get; set; }
            public int ModelID { get; set; }
            /// <summary>
            /// Compared through AccountInfo.Equals, which checks the username and the avatar
            /// object.
            /// </summary>
            public IHomeScreenView.AccountInfo Creator { get; set; }
            public DateTime PublishDate { get; set; }
            public int LotCount { get; set; }
            public int PartCount { get; set; }
            public int ColorCount { get; set; }
            public bool ContainsCustomParts { get; set; }
            public int ViewCount { get; set; }
            public int DownloadCount { get; set; }
            public int LikeCount { get; set; }
            public bool IsLikedByMe { get; set; }
            public bool IsDownloadable { get; set; }
            public bool IsPublished { get; set; }

            public bool Equals(InitializationData other)
            {
                // PublishDate uses DateTime.Equals, which compares ticks only, so two dates
                // differing only in Kind are equal.
                return ModelName == other.ModelName && ModelID == other.ModelID && Creator.Equals(other.Creator) && PublishDate.Equals(other.PublishDate) && LotCount == other.LotCount && PartCount == other.PartCount && ColorCount == other.ColorCount && ContainsCustomParts == other.ContainsCustomParts && ViewCount == other.ViewCount && DownloadCount == other.DownloadCount && LikeCount == other.LikeCount && IsLikedByMe == other.IsLikedByMe && IsDownloadable == other.IsDownloadable && IsPublished == other.IsPublished;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Hashes the same fourteen fields that Equals compares, so equal values give equal
                // hashes.
                var hashCode = new HashCode();
                hashCode.Add(ModelName);
                hashCode.Add(ModelID);
                hashCode.Add(Creator);
                hashCode.Add(PublishDate);
                hashCode.Add(LotCount);
                hashCode.Add(PartCount);
                hashCode.Add(ColorCount);
                hashCode.Add(ContainsCustomParts);
                hashCode.Add(ViewCount);
                hashCode.Add(DownloadCount);
                hashCode.Add(LikeCount);
                hashCode.Add(IsLikedByMe);
                hashCode.Add(IsDownloadable);
                hashCode.Add(IsPublished);
                return hashCode.ToHashCode();
            }

            /// <summary>
            /// Creator is written with its username only, because AccountInfo marks Avatar with
            /// JsonIgnore.
            /// </summary>
            public override string ToString()
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            }
        }
    }
}
