/*
 * Holds the gallery's fixed categories. The constructor builds each one from a display name or a
 * literal name, and all of them share the one API. Activity categories come from the backend and
 * load lazily. The first WaitUntilInitializedAsync starts the load and stores its task, and later
 * calls return that same stored task. Until the load finishes, ActivityCategories is empty. If the
 * backend refuses, the list stays empty and the refusal is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.DataModel.BackendData;

namespace Script.Services.GalleryCategoryService
{
    /// <summary>
    /// The main categories by their fixed names; the activities are asked of the backend once, on
    /// the first wait (none when it refuses).
    /// </summary>
    public class GalleryCategoryService : IGalleryCategoryService
    {
        private readonly IGalleryModelAPI _galleryModelAPI;
        /// <summary>
        /// Null until the first wait. Once set it is never cleared, so a load that failed is not
        /// started again.
        /// </summary>
        private UniTask? _initialization;

        public GalleryCategoryService(IGalleryModelAPI galleryModelAPI)
        {
            _galleryModelAPI = galleryModelAPI;
            StaffPicksCategory = new GalleryCategory(GalleryCategoryFilter.StaffPicks.GetDisplayName(), galleryModelAPI);
            PopularCategory = new GalleryCategory(GalleryCategoryFilter.Recommend.GetDisplayName(), galleryModelAPI);
            VehiclesCategory = new GalleryCategory("Vehicles", galleryModelAPI);
            SpaceCategory = new GalleryCategory("Space", galleryModelAPI);
            MechaCategory = new GalleryCategory("Mecha", galleryModelAPI);
            BuildingCategory = new GalleryCategory("Building", galleryModelAPI);
            AnimalCategory = new GalleryCategory("Animal", galleryModelAPI);
            CharacterCategory = new GalleryCategory("Character", galleryModelAPI);
            SeasonalCategory = new GalleryCategory("Seasonal", galleryModelAPI);
            LifeCategory = new GalleryCategory("Life", galleryModelAPI);
            MiscCategory = new GalleryCategory("Misc", galleryModelAPI);
        }

        /// <summary>
        /// Starts as an empty array, so code that reads it before loading gets an empty list rather
        /// than null.
        /// </summary>
        public IReadOnlyList<IGalleryCategory> ActivityCategories { get; private set; } = Array.Empty<IGalleryCategory>();

        public IGalleryCategory StaffPicksCategory { get; }
        public IGalleryCategory PopularCategory { get; }
        public IGalleryCategory VehiclesCategory { get; }
        public IGalleryCategory SpaceCategory { get; }
        public IGalleryCategory MechaCategory { get; }
        public IGalleryCategory BuildingCategory { get; }
        public IGalleryCategory AnimalCategory { get; }
        public IGalleryCategory CharacterCategory { get; }
        public IGalleryCategory SeasonalCategory { get; }
        public IGalleryCategory LifeCategory { get; }
        public IGalleryCategory MiscCategory { get; }

        public UniTask WaitUntilInitializedAsync()
        {
            // The ??= starts at most one load per service, and every caller gets the stored task.
            _initialization ??= LoadActivitiesAsync();
            return _initialization.Value;
        }

        private async UniTask LoadActivitiesAsync()
        {
            var response = await _galleryModelAPI.GetGalleryCategoriesAsync();
            if (!response.StatusCodeIsOk)
            {
                UnityEngine.Debug.LogWarning($"Gallery categories: {response.StatusCode} {response.ErrorText}");
                return;
            }

            // Only entries marked as activities become categories; each one's name is then sent to
            // the backend as the category filter on its queries.
            ActivityCategories = response.Data.Categories.Where(c => c.IsActivity)
                .Select(c => (IGalleryCategory)new GalleryCategory(c.Name, _galleryModelAPI)).ToList();
        }
    }
}
