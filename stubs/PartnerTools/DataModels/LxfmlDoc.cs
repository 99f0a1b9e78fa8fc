// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): the read model.
using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlDoc
    {
        public List<LxfmlBrick> Bricks = new List<LxfmlBrick>();

        public List<LxfmlModelOutlineGroup> ModelOutlinerRootGroups = new List<LxfmlModelOutlineGroup>();
    }
}
