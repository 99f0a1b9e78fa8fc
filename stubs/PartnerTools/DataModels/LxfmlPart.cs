// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): one part of a brick.
using System;
using System.Collections.Generic;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlPart
    {
        public string PartDesignId;
        public Guid Uuid;
        public List<LxfmlMaterial> Materials = new List<LxfmlMaterial>();
        public List<LxfmlDecoration> Decorations;
        public List<LxfmlBone> Bones = new List<LxfmlBone>();
        public PartType PartType;
    }
}
