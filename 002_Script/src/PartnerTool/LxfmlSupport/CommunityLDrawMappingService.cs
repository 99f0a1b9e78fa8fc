/*
 * Loads an XML table from the application data directory once, at construction, and turns it into
 * four lookups: LXFML id to LDraw id, LDraw id to LXFML id, LXFML id to placement matrix, and
 * LDraw id to decoration string. Load walks the entries of the document's first node and hands
 * each Transformation or Decoration entry to its own loader. Both loaders share MapIds for the two
 * id tables. Transformation entries overwrite id pairs that are already mapped, and Decoration
 * entries do not. The public lookups return null or the identity matrix when an id is unknown.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;
using Studio.Application.Services;
using Zenject;

namespace PartnerTool.LxfmlSupport
{
    public class CommunityLDrawMappingService : ICommunityLDrawMappingService
    {
        /// <summary>
        /// The name starts with a slash because it is joined to the directory by plain string
        /// concatenation, not Path.Combine.
        /// </summary>
        private readonly string _ldrawMappingFileName = "/ldraw_lxfv56.xml";

        private readonly Dictionary<string, string> _ldrawIdToLxfmlId = new();
        private readonly Dictionary<string, string> _lxfmlIdToLDrawId = new();
        private readonly Dictionary<string, Matrix4x4> _lxfmlIdToTransformation = new();
        private readonly Dictionary<string, string> _ldrawIdToLxfmlDecoration = new();

        public CommunityLDrawMappingService(IFileSystemService fileSystemService, StudioPathInfoManager studioPathInfoManager)
        {
            Load(fileSystemService, studioPathInfoManager);
        }

        /// <summary>
        /// A decoration that appears as a value in the decoration table takes priority, and
        /// lxfmlDesignId is then ignored. The result is the LDraw id of the first stored pair with
        /// that decoration. Otherwise the plain id table is used, which gives null for an unknown
        /// id.
        /// </summary>
        public string LxfmlToLDrawId(string lxfmlDesignId, string decoration = null)
        {
            if (_ldrawIdToLxfmlDecoration.ContainsValue(decoration))
            {
                // We have to look in the reverse way around to get the lxfml id from the ldraw id and decoration
                // This is different from other ids, where it is only one way
                return _ldrawIdToLxfmlDecoration.First(pair => pair.Value == decoration).Key;
            }

            return _lxfmlIdToLDrawId.GetValueOrDefault(lxfmlDesignId);
        }

        public string LDrawIdToLxfml(string ldrawId)
        {
            return _ldrawIdToLxfmlId.GetValueOrDefault(ldrawId);
        }

        /// <summary>
        /// An unmapped id gets the identity matrix, so the caller applies no extra offset or
        /// rotation.
        /// </summary>
        public Matrix4x4 GetLDrawToLxfmlTransformation(string lxfmlId)
        {
            if (_lxfmlIdToTransformation.TryGetValue(lxfmlId, out var matrix))
            {
                return matrix;
            }

            return Matrix4x4.identity;
        }

        public string GetLxfmlDecoration(string ldrawId)
        {
            if (_ldrawIdToLxfmlDecoration.TryGetValue(ldrawId, out var value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// The constructor is the only caller, so the tables are built once per service instance.
        /// </summary>
        private void Load(IFileSystemService fileSystemService, StudioPathInfoManager studioPathInfoManager)
        {
            var doc = new XmlDocument();
            // If studioPathInfoManager is null, the ?. yields null and the path becomes just
            // "/ldraw_lxfv56.xml".
            var filePath = studioPathInfoManager?.ApplicationDataDirectory + _ldrawMappingFileName;
            doc.Load(fileSystemService.GetFileStream(filePath));

            _lxfmlIdToLDrawId.Clear();
            _lxfmlIdToTransformation.Clear();
            _ldrawIdToLxfmlDecoration.Clear();
            _ldrawIdToLxfmlId.Clear();
            foreach (XmlNode node in doc.ChildNodes[0].ChildNodes)
            {
                // XmlNode.Attributes is null for non-element nodes such as comments and text, so
                // only elements reach the loaders.
                if (node.Attributes == null)
                {
                    continue;
                }

                if (node.Name == "Transformation")
                {
                    LoadTransformationNode(node);
                }

                if (node.Name == "Decoration")
                {
                    LoadDecorationNode(node);
                }
            }
        }

        /// <summary>
        /// Because MapIds is called without force here, an id pair mapped earlier for either side
        /// is kept. Only the first decoration seen for an LDraw id is stored, and a later duplicate
        /// still reaches MapIds before returning.
        /// </summary>
        private void LoadDecorationNode(XmlNode node)
        {
            var lxfmlId = node.Attributes["lego"].Value;
            var ldrawId = node.Attributes["ldraw"].Value;
            
            MapIds(lxfmlId, ldrawId, false);
            
            if (_ldrawIdToLxfmlDecoration.ContainsKey(ldrawId))
            {
                // Decoration already exists. Only the mapping is needed
                return;
            }

            var decoration = node.Attributes["decoration"].Value;
            _ldrawIdToLxfmlDecoration.Add(ldrawId, decoration);
        }

        /// <summary>
        /// With force set, the id pair of the last Transformation entry for an id wins. The matrix
        /// table keeps the first entry's matrix and logs each later duplicate.
        /// </summary>
        private void LoadTransformationNode(XmlNode node)
        {
            var lxfmlId = node.Attributes["lego"].Value;
            var ldrawId = node.Attributes["ldraw"].Value;

            MapIds(lxfmlId, ldrawId, true);
            
            if (_lxfmlIdToTransformation.ContainsKey(lxfmlId))
            {
                Debug.LogWarning($"Mapping exists for {lxfmlId}. Skip");
                return;
            }

            var tx = node.Attributes["tx"].Value;
            var ty = node.Attributes["ty"].Value;
            var tz = node.Attributes["tz"].Value;
            var ax = node.Attributes["ax"].Value;
            var ay = node.Attributes["ay"].Value;
            var az = node.Attributes["az"].Value;
            var angle = node.Attributes["angle"].Value;
            
            // float.Parse uses the invariant culture, so values written with a dot parse the same
            // on every locale.
            var pos = new Vector3(float.Parse(tx, CultureInfo.InvariantCulture), float.Parse(ty, CultureInfo.InvariantCulture), float.Parse(tz, CultureInfo.InvariantCulture));
            // The file stores the angle in radians, while AngleAxis takes degrees. For example,
            // 1.5708 becomes about 90 degrees of rotation about (ax, ay, az).
            var quat = Quaternion.AngleAxis(float.Parse(angle, CultureInfo.InvariantCulture) * Mathf.Rad2Deg,
                new Vector3(float.Parse(ax, CultureInfo.InvariantCulture), float.Parse(ay, CultureInfo.InvariantCulture), float.Parse(az, CultureInfo.InvariantCulture)));
            // The scale is fixed at one, so the matrix holds only the translation and rotation
            // read from the entry.
            var transformationMatrix = Matrix4x4.TRS(pos, quat, Vector3.one);
            _lxfmlIdToTransformation.Add(lxfmlId, transformationMatrix);
        }

        /// <summary>
        /// TryAdd leaves an existing entry in place and returns false. Only when force is true is
        /// that entry then replaced. Each direction is checked separately, so the two tables can
        /// hold pairs that do not mirror each other.
        /// </summary>
        private void MapIds(string lxfmlId, string ldrawId, bool force)
        {
            if (!_lxfmlIdToLDrawId.TryAdd(lxfmlId, ldrawId) && force)
            {
                // Already there. Override
                _lxfmlIdToLDrawId[lxfmlId] = ldrawId;
            }

            if (!_ldrawIdToLxfmlId.TryAdd(ldrawId, lxfmlId) && force)
            {
                // Already there. Override
                _ldrawIdToLxfmlId[ldrawId] = lxfmlId;
            }
        }
    }
}
