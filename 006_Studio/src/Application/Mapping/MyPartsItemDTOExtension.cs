/*
 * Copies a parts-list item's number, colour and quantity into the data model.
 */
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class MyPartsItemDTOExtension
    {
        public static MyPartsItem MapToDataModel(this MyPartsItemDTO item)
        {
            return new MyPartsItem
            {
                ItemNumber = item.ItemNumber,
                Color = item.Color,
                Quantity = item.Quantity
            };
        }
    }
}
