/*
 * Contract for building a brick palette from a wanted list, optionally including quantities.
 */
using Studio.DataModel.BackendData;

namespace Script.Services.WantedLists
{
        public interface IWantedListPaletteCreator
        {
                BrickPalette CreatePaletteFromWantedList(WantedList wantedList, bool withQuantity, int defaultLDrawColorId = int.MinValue);
        }
}
