// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): a decoration on a part surface.
namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlDecoration
    {
        public string imageId;
        public string surfaceName;
    }
}
