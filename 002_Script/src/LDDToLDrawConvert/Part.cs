using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace LDDToLDrawConvert
{
    /// <summary>
    /// One Part element of an LDD model: design, materials, decoration and its bone.
    /// </summary>
    public class Part
    {
        public string designID;
        public int[] materials;
        public string decoration;
        public Bone bone;

        public Part(XmlNode node)
        {
            designID = node.Attributes?["designID"]?.Value;
            decoration = node.Attributes?["decoration"]?.Value;
            materials = Array.ConvertAll(
                (node.Attributes?["materials"]?.Value ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries),
                m => int.Parse(m, CultureInfo.InvariantCulture));
            bone = new Bone(node.SelectSingleNode("Bone"));
        }

        /// <summary>
        /// The bone's transformation: twelve numbers, the images of the X, Y and Z axes, then the position.
        /// </summary>
        public class Bone
        {
            public Matrix4x4 transformation = Matrix4x4.identity;

            public Bone(XmlNode node)
            {
                var values = node?.Attributes?["transformation"]?.Value.Split(',');
                if (values == null || values.Length != 12)
                {
                    return;
                }

                var v = Array.ConvertAll(values, s => float.Parse(s, CultureInfo.InvariantCulture));
                transformation = new Matrix4x4(new Vector4(v[0], v[1], v[2], 0), new Vector4(v[3], v[4], v[5], 0),
                    new Vector4(v[6], v[7], v[8], 0), new Vector4(v[9], v[10], v[11], 1));
            }
        }
    }
}
