/*
 * Declares one contract: given an LDraw part name, supply a representative PartInfo.
 */
using Studio.DataModel.Info.Cache;
using Studio.DataModel.Info;

namespace Studio.Script.Application.Services
{
    public interface IPartsGroupInfoService
    {
        PartInfo GetRepresentativePartInfoFromLdrawPartName(string ldrawPartName);
    }
}
