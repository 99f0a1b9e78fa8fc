/*
 * Queries one gallery category's models from the backend, sending the category's name as the
 * filter and each query parameter enum as its name. A successful response is mapped to the data
 * model and returned with its total count. A refused response is logged and returns zero results
 * with an empty array, so this method never returns null.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
using Studio.BFF.API;
using UnityEngine;

namespace Script.Services.GalleryCategoryService
{
    /// <summary>
    /// A category whose models the backend lists by the category's name; a refused query gives an
    /// empty page.
    /// </summary>
    public class GalleryCategory : IGalleryCategory
    {
        private readonly IGalleryModelAPI _galleryModelAPI;

        public GalleryCategory(string name, IGalleryModelAPI galleryModelAPI)
        {
            Name = name;
            _galleryModelAPI = galleryModelAPI;
        }

        public string Name { get; }

        public async UniTask<GalleryCategoryQueryResult> GetModelsAsync(int page, int pageSize, GalleryModelQueryParameters parameters,
            CancellationToken cancellationToken = default)
        {
            // Each enum is sent as its name; a SortOrder of Descending, for example, is sent as
            // "Descending". The text filter is sent as given.
            var response = await _galleryModelAPI.GetGalleryModelsAsync(page, pageSize, Name, parameters.SortType.ToString(),
                parameters.SortOrder.ToString(), parameters.PublishDateFilter.ToString(), parameters.VisibilityFilter.ToString(),
                parameters.TextFilter, cancellationToken);
            if (!response.StatusCodeIsOk)
            {
                Debug.LogWarning($"Gallery category {Name}: {response.StatusCode} {response.ErrorText}");
                return new GalleryCategoryQueryResult { TotalResults = 0, Results = Array.Empty<Studio.DataModel.BackendData.GalleryModel>() };
            }

            var models = response.Data.MapToDataModel();
            return new GalleryCategoryQueryResult { TotalResults = models.TotalCount, Results = models.Items };
        }
    }
}
