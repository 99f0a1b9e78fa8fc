/*
 * Converts featured item records from the backend into FeaturedItem objects for the home screen's
 * featured section. The DTO's string media type and display mode become enums, while text, link
 * and media size fields are copied unchanged.
 */
using Cysharp.Threading.Tasks;
using Script.Patcher;
using Studio.BFF;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using UnityEngine;
using Zenject;

namespace Script.Services.FeaturedItems
{
    /// <summary>
    /// An item of the home screen's featured section: an image or a video, a label and a button
    /// that opens the link.
    /// </summary>
    public class FeaturedItem
    {
        public string Title { get; set; }
        public string LabelText { get; set; }
        public string ButtonText { get; set; }
        public string LinkUrl { get; set; }
        public FeaturedItemMediaType MediaType { get; set; }
        public string MediaUrl { get; set; }
        public int MediaWidth { get; set; }
        public int MediaHeight { get; set; }
        public FeaturedItemDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Only the exact, case-sensitive string "VIDEO" gives Video, and only "ONCE" gives Once.
        /// Any other value, null included, falls back to Image or Default, so "video" maps to
        /// Image. A null item throws NullReferenceException.
        /// </summary>
        public static FeaturedItem Map(FeaturedItemDTO item)
        {
            return new FeaturedItem
            {
                Title = item.Title,
                LabelText = item.LabelText,
                ButtonText = item.ButtonText,
                LinkUrl = item.LinkUrl,
                MediaType = item.MediaType == "VIDEO" ? FeaturedItemMediaType.Video : FeaturedItemMediaType.Image,
                MediaUrl = item.MediaUrl,
                MediaWidth = item.MediaWidth,
                MediaHeight = item.MediaHeight,
                DisplayMode = item.DisplayMode == "ONCE" ? FeaturedItemDisplayMode.Once : FeaturedItemDisplayMode.Default
            };
        }
    }

    public enum FeaturedItemMediaType
    {
        Image,
        Video,
    }
    
    public enum FeaturedItemDisplayMode
    {
        Default,
        Once,
        /// <summary>
        /// Map never yields NPS, so this mode appears only when DisplayMode is set directly.
        /// </summary>
        NPS,
    }
}
