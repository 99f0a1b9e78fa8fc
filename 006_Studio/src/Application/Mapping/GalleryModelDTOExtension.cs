/*
 * Maps gallery responses into data-model objects. Single models and lists share one mapper, and
 * null URLs or creators stay null rather than becoming empty objects. A details response is mapped
 * into images plus description content items, whose type is picked from a string code.
 */
using System;
using System.Linq;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class GalleryModelDTOExtension
    {
        public static GalleryModel MapToDataModel(this GalleryModelDTO model)
        {
            // IsLiked on the response fills IsModelLiked; each image URL is wrapped in a
            // GalleryImage only when it is non-null.
            return new GalleryModel
            {
                ModelId = model.ModelId,
                ModelName = model.ModelName,
                Creator = model.Creator == null ? null : new User
                {
                    UserId = model.Creator.UserId,
                    Username = model.Creator.Username,
                    AvatarUrl = model.Creator.AvatarUrl
                },
                MainThumbnail = model.MainThumbnailUrl == null ? null : new GalleryImage { Url = model.MainThumbnailUrl },
                MainImage = model.MainImageUrl == null ? null : new GalleryImage { Url = model.MainImageUrl },
                PublishDate = model.PublishDate,
                CreationDate = model.CreationDate,
                ModifiedDate = model.ModifiedDate,
                ViewCount = model.ViewCount,
                DownloadCount = model.DownloadCount,
                LikeCount = model.LikeCount,
                IsModelLiked = model.IsLiked,
                IsDownloadable = model.IsDownloadable,
                IsPublished = model.IsPublished
            };
        }

        public static PagedResult<GalleryModel> MapToDataModel(this GalleryModelListResponseDTO list)
        {
            // TotalCount is copied from the response and never counted from Items, and a null
            // model list gives an empty Items array.
            return new PagedResult<GalleryModel>
            {
                TotalCount = list.TotalCount,
                Items = (list.Models ?? new System.Collections.Generic.List<GalleryModelDTO>()).Select(m => m.MapToDataModel()).ToArray()
            };
        }

        public static GalleryModelDetails MapToDataModel(this GalleryModelDetailsDTO details)
        {
            return new GalleryModelDetails
            {
                PartCount = details.PartCount,
                LotCount = details.LotCount,
                ColorCount = details.ColorCount,
                HasCustomParts = details.HasCustomParts,
                Images = (details.ImageUrls ?? new System.Collections.Generic.List<string>())
                    .Select(url => new GalleryModelDetailsImage { Image = new GalleryImage { Url = url } }).ToList(),
                DescriptionContents = (details.Description ?? new System.Collections.Generic.List<GalleryContentItemDTO>())
                    .Select(c => new GalleryModelContentItem
                    {
                        ContentType = c.ContentType switch
                        {
                            "IMAGE" => ContentItemType.Image,
                            "VIDEO" => ContentItemType.Video,
                            _ => ContentItemType.MarkDownText
                        },
                        HTMLText = c.HtmlText,
                        MediaFile = c.MediaUrl == null ? null : new GalleryImage { Url = c.MediaUrl },
                        ExternalLinkUrl = c.ExternalLinkUrl
                    }).ToList()
            };
        }
    }
}
