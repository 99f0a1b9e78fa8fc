using System.Collections.Generic;
using System.Xml;
using Script.UI_Script.Exporter;
using Studio.DataModel.Info;

namespace LEGOModelImporter
{
    /// <summary>
    /// Writes an LDraw file as LXFML of one version and tells which parts it had to leave out.
    /// </summary>
    public interface ILDrawConverter
    {
        LXFMLVersion LXFMLVersion { get; }

        XmlDocument ConvertLDrawToLXFML(LDrawFile ldrawfile, string name);

        void GetMissingPartsInfoFromLastConversion(out List<PartInfo> nonExistingPartInfoList,
            out List<PartInfo> missingPartInfoList, out List<PartInfo> missingAssemblyInfoList,
            out List<PartInfo> missingDecorationsInfoList, out List<PartInfo> missingStickersInfoList);
    }
}
