using UnityEngine;

namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Part ids, placements and decorations between LDraw and LXFML.
    /// </summary>
    public interface ICommunityLDrawMappingService
    {
        string LxfmlToLDrawId(string lxfmlDesignId, string decoration = null);
        string LDrawIdToLxfml(string ldrawId);
        Matrix4x4 GetLDrawToLxfmlTransformation(string lxfmlId);
        string GetLxfmlDecoration(string ldrawId);
    }
}
