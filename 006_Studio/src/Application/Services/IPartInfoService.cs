using System.Collections.Generic;
using Studio.DataModel.Info;

namespace Studio.Application.Services
{
    /// <summary>
    /// The parts catalogue looked up by BL, LDraw or Studio item number.
    /// </summary>
    public interface IPartInfoService
    {
        IEnumerable<string> GetKnownBLItemNos();
        PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo);
        PartInfo GetFirstMappingInfoFromLDraw(string ldrawItemNo);
        PartInfo GetMappingInfoFromStudioItemNo(string studioItemNo);
    }
}
