// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): the kind of a part.
namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public enum PartType
    {
        Normal
    }
}
