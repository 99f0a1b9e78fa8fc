// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): one brick.
using System;
using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlBrick
    {
        public string DesignId;
        public string DesignIdFull;
        public Guid Uuid;
        public List<LxfmlPart> Parts = new List<LxfmlPart>();
    }
}
