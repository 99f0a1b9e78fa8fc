using System.Collections.Generic;
using Studio.Application.Services;
using Studio.DataModel.BackendData;

namespace Script.Services.WantedLists
{
    public interface IWantedListConverter
    {
        WantedList ConvertToWantedList(Dictionary<LDrawPart, int> partQuantities, string name);
    }

    /// <summary>
    /// Builds a wanted list of BL item numbers and colors, counting parts that have no mapping
    /// instead of listing them.
    /// </summary>
    public class WantedListConverter : IWantedListConverter
    {
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartInfoService _partInfoMapper;

        public WantedListConverter(IColorLibrary colorLibrary, IPartInfoService partInfoMapper)
        {
            _colorLibrary = colorLibrary;
            _partInfoMapper = partInfoMapper;
        }

        public WantedList ConvertToWantedList(Dictionary<LDrawPart, int> partQuantities, string name)
        {
            var wantedItems = GenerateWantedItems(partQuantities, out int unknownPartCount);
            return new WantedList() { Name = name, NumberOfUnknownItems = unknownPartCount, Items = wantedItems };
        }

        /// <summary>
        /// Get a list of <see cref="WantedItem"/> to be used to build a new <see cref="WantedList"/> to send to Backend
        /// </summary>
        /// <param name="modelPartsMapping">A dictionary with key as LDraw Part and value as quantity</param>
        /// <param name="unknownPartCount">The number of parts that are unable to find a mapping to construct <see cref="WantedItem"/></param>
        /// <returns>List of <see cref="WantedItem"/></returns>
        private List<WantedItem> GenerateWantedItems(Dictionary<LDrawPart, int> modelPartsMapping, out int unknownPartCount)
        {
            var partItems = new List<WantedItem>();
            unknownPartCount = 0;

            foreach (var (modelPart, qty) in modelPartsMapping)
            {
                //Firstly, try to get from the mapping from the model's part info
                var partInfo = modelPart.Model == null
                    ? _partInfoMapper.GetFirstMappingInfoFromLDraw(modelPart.PartName)
                    : modelPart.Model.PartInfo;

                string blItemNo;
                
                // Part info wins even when its item number is empty; a custom item number is used
                // only when there is no part info.
                if (partInfo != null)
                    blItemNo = partInfo.BLItemNo;
                else if (!string.IsNullOrEmpty(modelPart.Model?.CustomBLItemNo))
                    blItemNo = modelPart.Model.CustomBLItemNo;
                else
                {
                    // Counts distinct entries, not quantities: an unknown part needed 4 times adds
                    // 1.
                    unknownPartCount++;
                    continue;
                }

                var blColorId = _colorLibrary.GetBLColorIdFromLDrawId(modelPart.ColorCode);

                var item = new WantedItem()
                {
                    ItemType = ItemType.Part,
                    ItemNumber = blItemNo,
                    ColorId = blColorId,
                    Quantity = qty
                };

                partItems.Add(item);
            }

            return partItems;
        }
    }
}
