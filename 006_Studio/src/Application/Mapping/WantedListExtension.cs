/*
 * Converts a wanted list into the list of items sent to the backend, one per entry and in the same
 * order.
 */
using System.Collections.Generic;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class WantedListExtension
    {
        public static List<WantedListItemDTO> MapToBFFItemList(this WantedList wantedList)
        {
            return wantedList.Items.ConvertAll(item =>
                new WantedListItemDTO(item.ItemType.ToBFFItemType(), item.ItemNumber, item.ColorId, item.Quantity));
        }
    }
}
