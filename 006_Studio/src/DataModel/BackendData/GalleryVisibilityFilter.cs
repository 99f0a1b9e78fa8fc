namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Which public gallery models are listed: all, or only those not for sale or for sale.
    /// </summary>
    public enum GalleryVisibilityFilter
    {
        PublicModel,
        PublicModelNotForSale,
        PublicModelForSale
    }
}
