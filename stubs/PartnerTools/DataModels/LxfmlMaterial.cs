// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): a part's material.
namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlMaterial
    {
        public int ColorId;
    }
}
