/*
 * Describes parts mapped from a source to a replacement with an item number and type, and keeps
 * them both as a list and as a lookup by source that XML serialization skips.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace PriviNex.PartUtils
{
    public class InvalidPart
    {
        public string source;
        public string replacement;
        public string BLItemNo;
        public InvalidPartType Type;
    }

    public class InvalidPartMap
    {
        public readonly List<InvalidPart> PartsList = new();

        [XmlIgnoreAttribute]
        public Dictionary<string, InvalidPart> PartsDictionary;

        /// <summary>
        /// Rebuilds the lookup from PartsList, so it reflects the list as of the last call; a
        /// duplicate or null source makes Dictionary.Add throw.
        /// </summary>
        public void UpdateDictionary()
        {
            if (PartsDictionary == null)
            {
                PartsDictionary = new Dictionary<string, InvalidPart>();
            }

            PartsDictionary.Clear();
            foreach (InvalidPart part in PartsList)
            {
                PartsDictionary.Add(part.source, part);
            }
        }
    }
}
