/*
 * Turns a price-guide entry into a price record in the caller's currency.
 */
using System;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class PriceGuideItemDTOExtension
    {
        public static BrickPriceInfo MapToDataModel(this PriceGuideItemDTO item, string currency)
        {
            return new BrickPriceInfo
            {
                Currency = currency,
                Price = item.AvgPrice,
                LastUpdatedTime = DateTime.Now
            };
        }
    }
}
