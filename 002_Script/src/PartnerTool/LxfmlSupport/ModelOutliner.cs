/*
 * Plain data shapes for a model outline: a version triple, the active build's ID, and a tree of
 * nodes. Each node lists its bricks and nests child nodes of the same type to any depth. The types
 * have settable properties only and no behaviour.
 */
using System;
using UnityEngine;

namespace PartnerTool.LxfmlSupport
{
    public class ModelOutliner
    {
        public Guid ActiveBuildUuid { get; set; }

        public VersionModel Version { get; set; }
        public GenericNode[] Model { get; set; }

        public class GenericNode
        {
            public Guid Uuid { get; set; }
            public string Name { get; set; }
            public string NodeType { get; set; }
            public BrickNode[] Bricks { get; set; }
            public GenericNode[] Children { get; set; }
        }

        public class BrickNode
        {
            public Guid Uuid { get; set; }
            public Guid LegoBrick { get; set; }
            public string Name { get; set; }
        }

        public class VersionModel
        {
            public int Major { get; set; }
            public int Minor { get; set; }
            public int Patch { get; set; }
        }
    }
}
