namespace Studio.DataModel.BackendData
{
    public static class GalleryCategoryFilterExtensions
    {
        /// <summary>
        /// The name the gallery shows for the category, which is also the category's name.
        /// </summary>
        public static string GetDisplayName(this GalleryCategoryFilter filter)
        {
            switch (filter)
            {
                case GalleryCategoryFilter.StaffPicks:
                    return "Staff Picks";
                case GalleryCategoryFilter.Recommend:
                    return "Popular";
                default:
                    return "All";
            }
        }
    }
}
