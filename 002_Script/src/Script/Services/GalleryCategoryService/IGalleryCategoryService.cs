/*
 * Declares the gallery's category set: a fixed group of named categories that are always present,
 * and activity categories. Callers should read the activity categories only after awaiting
 * WaitUntilInitializedAsync, because the implementation fills them from the backend during that
 * wait.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Script.Services.GalleryCategoryService
{
    /// <summary>
    /// The gallery's main categories and the activities the backend names.
    /// </summary>
    public interface IGalleryCategoryService
    {
        UniTask WaitUntilInitializedAsync();

        IReadOnlyList<IGalleryCategory> ActivityCategories { get; }

        IGalleryCategory StaffPicksCategory { get; }
        IGalleryCategory PopularCategory { get; }
        IGalleryCategory VehiclesCategory { get; }
        IGalleryCategory SpaceCategory { get; }
        IGalleryCategory MechaCategory { get; }
        IGalleryCategory BuildingCategory { get; }
        IGalleryCategory AnimalCategory { get; }
        IGalleryCategory CharacterCategory { get; }
        IGalleryCategory SeasonalCategory { get; }
        IGalleryCategory LifeCategory { get; }
        IGalleryCategory MiscCategory { get; }
    }
}
