using System.Collections.Generic;
using Studio.DataModel.BackendData;

namespace Script.Services.GalleryCategoryService
{
    /// <summary>
    /// One page of a category's models and how many the category holds.
    /// </summary>
    public class GalleryCategoryQueryResult
    {
        public int TotalResults { get; set; }

        public IReadOnlyList<GalleryModel> Results { get; set; }
    }
}
