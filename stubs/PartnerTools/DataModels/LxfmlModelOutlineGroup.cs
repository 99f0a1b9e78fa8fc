// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): a group of the model outline.
using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlModelOutlineGroup
    {
        public string Name;
        public LxfmlModelOutlineGroup Parent;
        public List<LxfmlModelOutlineGroup> Children = new List<LxfmlModelOutlineGroup>();
        public List<LxfmlBrick> Bricks = new List<LxfmlBrick>();
    }
}
