/*
 * Converts LDD model files (.lxf zip archives or plain .lxfml XML) into LDraw text by reading
 * every Part element, mapping its design ID, decoration and materials to an LDraw part file and
 * color code, and turning its bone transform plus a per-part correction matrix into an LDraw
 * position and 3x3 rotation. The mapping tables are filled once, when the object is constructed.
 * They come first from ldraw.xml and ExceptionalLDD.txt in the application data directory, then
 * from each new-parts update folder in sorted order, so later entries overwrite earlier ones.
 * Conversion only reads these tables, but both loading and conversion write LDDItemNo onto part
 * info objects returned by the part info service.
 */
namespace LDDToLDrawConvert
{
    using Script.Supports;
    using Studio.Application.Services;
    using Studio.DataModel.Info;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Xml;
    using UnityEngine;

    public class LDDToLDrawConverter : ILDDToLDrawConverter
    {
        /// <summary>
        /// Same file name is looked up in the application data directory and in every update
        /// folder.
        /// </summary>
        public const string LDrawMappingFileName = "ldraw.xml";
        public const string ParsingLxfMessage = "Parsing lxf...";

        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly IFileSystemService _fileSystemService;
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartInfoService _partInfoService;
        private readonly StudioPathInfoManager _studioPathInfoManager;

        private Dictionary<string, Assembly> _assemblyMapFromLDD;
        /// <summary>
        /// Lowercased LDD design ID to LDraw part ID, filled from Transformation entries whose type
        /// is empty or from_lego.
        /// </summary>
        private Dictionary<string, string> _brickMapFromLDD;
        /// <summary>
        /// Keyed by (LDD design ID, decoration), both lowercased, filled from Decoration entries
        /// whose type is empty or from_lego.
        /// </summary>
        private Dictionary<(string, string), string> _decorationMapFromLDDToLDraw;

        /// <summary>
        /// Keys are "column0_column1" from ExceptionalLDD.txt rows, and values are column 2.
        /// Conversion looks them up as "designID_secondMaterial".
        /// </summary>
        private Dictionary<string, string> _exceptionalLddToLdrawMappingDic;

        /// <summary>
        /// Keyed by LDraw ID alone; conversion uses it only when the (design ID, LDraw ID) pair has
        /// no entry in the pair-keyed map.
        /// </summary>
        private Dictionary<string, Matrix4x4> _transformationMapFromLDD;
        private Dictionary<(string, string), Matrix4x4> _transformationMapFromLDDToLDraw;

        /// <summary>
        /// Loading happens here, so constructing the converter reads the mapping files.
        /// LoadLdrawXml creates every dictionary before its try block, so later lookups never meet
        /// a null table even if loading fails.
        /// </summary>
        public LDDToLDrawConverter(
            INewPartsUpdatePathList newPartsUpdatePathList,
            IFileSystemService fileSystemService,
            IColorLibrary colorLibrary,
            IPartInfoService partInfoService,
            StudioPathInfoManager studioPathInfoManager)
        {
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _fileSystemService = fileSystemService;
            _colorLibrary = colorLibrary;
            _partInfoService = partInfoService;
            _studioPathInfoManager = studioPathInfoManager;

            LoadLdrawXml();
        }

        /// <summary>
        /// Returns "" for an unrecognised extension and null when cancelled. Otherwise it returns a
        /// header plus one type-1 line per Part. If the XML could not be loaded, the document stays
        /// empty and only the header comes back.
        /// </summary>
        public string ConvertLxfToLdr(string filePath, CancellationToken cancellationToken, IProgress<BasicProgressData> progressUpdate = null)
        {
            var xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external resources referenced by the
            // document.
            xmlDoc.XmlResolver = null;

            // The extension check is case-sensitive, so a name ending in ".LXF" falls through to
            // the empty-string return.
            if (filePath.EndsWith(".lxf"))
            {
                var isLxfmlLoaded = false;

                try
                {
                    var xmlMemStream = new MemoryStream();

                    var lxfFile = new Ionic.Zip.ZipFile(filePath);

                    foreach (var zipEntry in lxfFile)
                    {
                        // Only the entry named exactly IMAGE100.LXFML is used, and the loop breaks
                        // on the first successful load.
                        if (zipEntry.FileName == "IMAGE100.LXFML")
                        {
                            zipEntry.Extract(xmlMemStream);

                            try
                            {
                                // ToArray copies the extracted bytes into a new stream positioned
                                // at zero; xmlMemStream itself sits at its end after Extract.
                                xmlDoc.Load(new MemoryStream(xmlMemStream.ToArray()));

                                isLxfmlLoaded = true;

                                break;
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }

                    lxfFile.Dispose();

                    xmlMemStream.Close();
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }

                // 지정된 파일명으로 xml 파싱 실패 시 텍스트 파일형태로 파싱
                if (!isLxfmlLoaded)
                {
                    // If this fallback also fails, the exception is only logged and xmlDoc stays
                    // empty.
                    try
                    {
                        using (var fileStream = new FileStream(filePath, FileMode.Open))
                        {
                            xmlDoc.Load(fileStream);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            else if (filePath.EndsWith(".lxfml"))
            {
                try
                {
                    using (var fileStream = new FileStream(filePath, FileMode.Open))
                    {
                        xmlDoc.Load(fileStream);
                    }
                }
                catch
                {
                    Debug.Log("exception");
                }
            }
            else
            {
                return "";
            }

            progressUpdate?.Report(new BasicProgressData(1, 0, ParsingLxfMessage));

            // GetElementsByTagName matches Part elements at any depth, in document order.
            var xmlList = xmlDoc.GetElementsByTagName("Part");
            var xmlString = "";

            // Header lines end with CRLF, like every part line appended below.
            xmlString += "0 FILE UntitledModel.ldr\r\n0 Untitled Model\r\n0 Name:  UntitledModel\r\n0 Author:  \r\n";

            var nodeCount = xmlList.Count;

            // Any exception inside the loop, such as a Part with no materials, ends the loop here,
            // and the lines built so far are still returned.
            try
            {
                for (var i = 0; i < nodeCount; i++)
                {
                    // Cancellation is checked once per part and yields null rather than partial
                    // text, so callers must tell null apart from "".
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }
                    
                    var part = new Part(xmlList[i]);

                    string partID;
                    var colorID = 0;

                    var materialId1 = part.materials[0];
                    // With a single material the second one stays 0, so the exceptional-mapping
                    // key becomes e.g. "3001_0".
                    var materialId2 = 0;

                    if (part.materials.Length > 1)
                    {
                        materialId2 = part.materials[1];
                    }

                    // Lookup order: decoration map (only when a decoration is set), then
                    // exceptional map, then brick map, then designID + ".dat". Example: design
                    // "3001", no decoration, materials [21]: key "3001_0" misses, then the brick
                    // map is tried, and only if that also misses is the part written as
                    // "3001.dat".
                    if (string.IsNullOrEmpty(part.decoration) ||
                        _decorationMapFromLDDToLDraw.TryGetValue((part.designID, part.decoration), out partID) == false)
                    {
                        if (_exceptionalLddToLdrawMappingDic.TryGetValue($"{part.designID}_{materialId2}",
                                out partID) == false)
                        {
                            if (_brickMapFromLDD.TryGetValue(part.designID, out var value))
                            {
                                partID = value;
                            }
                            else
                            {
                                partID = part.designID + ".dat";
                            }
                        }
                    }

                    // An unmapped material is only logged, and -1 is then written as the line's
                    // color code.
                    if ((colorID = _colorLibrary.GetLDrawColorCodeFromLDDId(materialId1)) == -1)
                    {
                        Debug.Log("No mapping Info. for material ID: " + materialId1);
                    }

                    var partTransf = Matrix4x4.identity; 

                    // The pair-keyed correction wins and also stamps the LDD ID on the first
                    // mapping info for the LDraw part. Otherwise the LDraw-keyed correction is
                    // used, and with neither the correction stays identity.
                    if (_transformationMapFromLDDToLDraw.ContainsKey((part.designID, partID)))
                    {
                        partTransf = _transformationMapFromLDDToLDraw[(part.designID, partID)];

                        var partInfo = _partInfoService.GetFirstMappingInfoFromLDraw(partID);

                        if (partInfo is not null)
                        {
                            partInfo.LDDItemNo = part.designID;
                        }
                        else
                        {
                            Debug.Log("MissingPart: " + partID);
                        }
                    }
                    else
                    {
                        if (_transformationMapFromLDD.TryGetValue(partID, out var value))
                        {
                            partTransf = value;
                        }
                    }

                    var adjust = Matrix4x4.identity;
                    var pivot = Matrix4x4.identity;
                    var bone = part.bone.transformation;
                    var partInverse = bone.inverse;

                    // Multiplying identity by partTransf leaves adjust equal to the correction
                    // matrix, and pivot is its inverse.
                    adjust *= partTransf;
                    pivot = adjust.inverse;

                    var partInverseRotMat = partInverse;
                    // Zeroing the translation column (m03, m13, m23) keeps only the rotation part
                    // of the inverse bone matrix; the same is done to pivot below.
                    partInverseRotMat.m03 = 0;
                    partInverseRotMat.m13 = 0;
                    partInverseRotMat.m23 = 0;

                    var pivotRotMat = pivot;
                    pivotRotMat.m03 = 0;
                    pivotRotMat.m13 = 0;
                    pivotRotMat.m23 = 0;

                    // Column 3 holds the translation, so these are the correction offset and the
                    // bone position.
                    var pivotPos = adjust.GetColumn(3);
                    var bonePos = bone.GetColumn(3);

                    var LDD2LDrawMat = Matrix4x4.identity;
                    // A matrix that negates X is its own inverse, so M * R * M re-expresses
                    // rotation R with the X axis mirrored. With identity bone and correction
                    // rotations, finalMat comes out as identity.
                    LDD2LDrawMat.m00 = -1;

                    var finalMat = LDD2LDrawMat * partInverseRotMat * pivotRotMat * LDD2LDrawMat;

                    var tempMat = partInverseRotMat * pivotRotMat;
                    // The position is the bone position minus the correction offset rotated into
                    // the bone frame, scaled by 25 with Y and Z negated. Example: bonePos (0.8,
                    // 0.96, 0) and tempPos (0, 0, 0) give (20, -24, 0).
                    var tempPos = tempMat.MultiplyPoint(pivotPos);
                    var convertedPos = new Vector4((bonePos.x - tempPos.x) * 25, -(bonePos.y - tempPos.y) * 25,
                        -(bonePos.z - tempPos.z) * 25, 1);

                    // Fields are color, x y z, then the nine rotation entries row by row, then the
                    // part file. Each number uses six decimals and invariant culture, so the
                    // decimal separator is '.' in every locale.
                    var item = $"1 {colorID} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", convertedPos.x)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", convertedPos.y)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", convertedPos.z)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m00)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m01)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m02)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m10)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m11)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m12)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m20)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m21)} {string.Format(CultureInfo.InvariantCulture, "{0:f6}", finalMat.m22)} {partID}";

                    xmlString += item + "\r\n";
                    
                    // i is zero-based, so the last report in the loop is (nodeCount, nodeCount -
                    // 1).
                    progressUpdate?.Report(new BasicProgressData(nodeCount, i, ParsingLxfMessage));
                };
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return xmlString;
        }

        /// <summary>
        /// Every table is created or cleared first, so a repeated call rebuilds from scratch.
        /// Everything after that sits in one try block, so any exception, for example a missing
        /// base ExceptionalLDD.txt, stops all later loading, including the update folders.
        /// </summary>
        private void LoadLdrawXml()
        {
            if (_brickMapFromLDD is null)
            {
                _brickMapFromLDD = new Dictionary<string, string>();
            }
            else
            {
                _brickMapFromLDD.Clear();
            }

            if (_assemblyMapFromLDD is null)
            {
                _assemblyMapFromLDD = new Dictionary<string, Assembly>();
            }
            else
            {
                _assemblyMapFromLDD.Clear();
            }

            if (_transformationMapFromLDD is null)
            {
                _transformationMapFromLDD = new Dictionary<string, Matrix4x4>();
            }
            else
            {
                _transformationMapFromLDD.Clear();
            }

            if (_decorationMapFromLDDToLDraw is null)
            {
                _decorationMapFromLDDToLDraw = new Dictionary<(string, string), string>();
            }
            else
            {
                _decorationMapFromLDDToLDraw.Clear();
            }

            if (_transformationMapFromLDDToLDraw is null)
            {
                _transformationMapFromLDDToLDraw = new Dictionary<(string, string), Matrix4x4>();
            }
            else
            {
                _transformationMapFromLDDToLDraw.Clear();
            }

            if (_exceptionalLddToLdrawMappingDic is null)
            {
                _exceptionalLddToLdrawMappingDic = new Dictionary<string, string>();
            }
            else
            {
                _exceptionalLddToLdrawMappingDic.Clear();
            }

            try
            {
                // Plain concatenation, so ApplicationDataDirectory must already end with a
                // directory separator.
                var filename = _studioPathInfoManager.ApplicationDataDirectory + LDrawMappingFileName;

                var doc = new XmlDocument();

                using (var ldrawXmlS = _fileSystemService.GetFileStream(filename))
                {
                    doc.Load(ldrawXmlS);

                    var transNodeList = doc.GetElementsByTagName("Transformation");
                    var decoNodeList = doc.GetElementsByTagName("Decoration");

                    // Transformations are inserted before decorations, so a decoration entry
                    // overwrites a transformation entry with the same keys in the shared matrix
                    // maps.
                    InsertTransformMapping(transNodeList);
                    InsertDecorationMapping(decoNodeList);
                }

                var exceptionalString = File.ReadAllLines(_studioPathInfoManager.ApplicationDataDirectory + "ExceptionalLDD.txt");

                // Starting at 1 skips the header row. Each row needs at least three tab-separated
                // columns, or the index error aborts the rest of loading, and a repeated key keeps
                // its last value.
                for (var i = 1; i < exceptionalString.Length; i++)
                {
                    var elements = exceptionalString[i].Split('\t');

                    _exceptionalLddToLdrawMappingDic[elements[0] + "_" + elements[1]] = elements[2];
                }

                if (_newPartsUpdatePathList.HasUpdatesDirectory)
                {
                    // Read from new ldraw files directory
                    // Sorted to make sure the most up to date archive is applied last
                    var newPartsUpdatesSorted = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
                    foreach (var updateDir in newPartsUpdatesSorted)
                    {
                        // Each update folder may supply ldraw.xml and ExceptionalLDD.txt
                        // independently, and a missing file is just skipped.
                        var ldrawXmlPath = Path.Combine(updateDir, LDrawMappingFileName);

                        if (_fileSystemService.FileExists(ldrawXmlPath))
                        {
                            using (var ldrawXmlS = _fileSystemService.GetFileStream(ldrawXmlPath))
                            {
                                var updateDoc = new XmlDocument();
                                updateDoc.Load(ldrawXmlS);

                                var transNodeList = updateDoc.GetElementsByTagName("Transformation");
                                var decoNodeList = updateDoc.GetElementsByTagName("Decoration");

                                InsertTransformMapping(transNodeList);
                                InsertDecorationMapping(decoNodeList);
                            }
                        }

                        var exceptionalLdDPath = $"{updateDir}{Path.DirectorySeparatorChar}ExceptionalLDD.txt";
                        if(_fileSystemService.FileExists(exceptionalLdDPath))
                        {
                            var updateExceptionalString =  File.ReadAllLines(exceptionalLdDPath);

                            for (int i = 1; i < updateExceptionalString.Length; i++)
                            {
                                var elements = updateExceptionalString[i].Split('\t');
                                _exceptionalLddToLdrawMappingDic[elements[0] + "_" + elements[1]] = elements[2];
                            }
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Fills the matrix and brick tables from Transformation elements. The ldraw, lego and type
        /// attributes must all exist, though type may be empty. A failing node is logged and
        /// skipped without stopping the loop.
        /// </summary>
        private void InsertTransformMapping(XmlNodeList nodeList)
        {
            for (var i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                if (node.NodeType == XmlNodeType.Element)
                {
                    try
                    {
                        var ldrawID = node.Attributes["ldraw"].Value.ToLower();
                        var ldd = node.Attributes["lego"].Value.ToLower();
                        var transType = node.Attributes["type"].Value.ToLower();

                        var tx = node.Attributes.GetNamedItem("tx").InnerText;
                        var ty = node.Attributes.GetNamedItem("ty").InnerText;
                        var tz = node.Attributes.GetNamedItem("tz").InnerText;
                        var ax = node.Attributes.GetNamedItem("ax").InnerText;
                        var ay = node.Attributes.GetNamedItem("ay").InnerText;
                        var az = node.Attributes.GetNamedItem("az").InnerText;
                        var angle = node.Attributes.GetNamedItem("angle").InnerText;

                        var pos = new Vector3(float.Parse(tx, CultureInfo.InvariantCulture), float.Parse(ty, CultureInfo.InvariantCulture), float.Parse(tz, CultureInfo.InvariantCulture));
                        // The angle attribute is in radians and AngleAxis takes degrees; for
                        // example 1.5707964 becomes 90 degrees about (ax, ay, az).
                        var rot = Quaternion.AngleAxis(float.Parse(angle, CultureInfo.InvariantCulture) * Mathf.Rad2Deg,
                            new Vector3(float.Parse(ax, CultureInfo.InvariantCulture), float.Parse(ay, CultureInfo.InvariantCulture), float.Parse(az, CultureInfo.InvariantCulture)));
                        var mat = Matrix4x4.TRS(pos, rot, Vector3.one);

                        // An empty type fills all three tables and stamps the LDD ID. to_lego only
                        // stamps the LDD ID, and from_lego fills the pair-keyed matrix and brick
                        // map but not the LDraw-keyed matrix. Any other type is ignored.
                        if (string.IsNullOrEmpty(transType))
                            // active mapping
                        {
                            _transformationMapFromLDDToLDraw[(ldd, ldrawID)] = mat;

                            _transformationMapFromLDD[ldrawID] = mat;
                            _brickMapFromLDD[ldd] = ldrawID;

                            var partInfo = _partInfoService.GetFirstMappingInfoFromLDraw(ldrawID);
                            if (partInfo is not null)
                            {
                                partInfo.LDDItemNo = ldd;
                            }
                        }
                        else if (transType == "to_lego")
                        {
                            var partInfo = _partInfoService.GetFirstMappingInfoFromLDraw(ldrawID);
                            if (partInfo is not null)
                            {
                                partInfo.LDDItemNo = ldd;
                            }
                        }
                        else if (transType == "from_lego")
                        {
                            _transformationMapFromLDDToLDraw[(ldd, ldrawID)] = mat;

                            _brickMapFromLDD[ldd] = ldrawID;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log(node.OuterXml);
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Same attribute rules as the transformation pass, plus a required decoration attribute.
        /// </summary>
        private void InsertDecorationMapping(XmlNodeList nodeList)
        {
            for (var i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                if (node.NodeType == XmlNodeType.Element)
                {
                    try
                    {
                        var ldrawID = node.Attributes["ldraw"].Value.ToLower();
                        var ldd = node.Attributes["lego"].Value.ToLower();
                        var transType = node.Attributes["type"].Value.ToLower();
                        var deco = node.Attributes["decoration"].Value.ToLower();

                        // The decoration mapping is stored before the transform attributes are
                        // parsed, so a node with bad transform data still keeps its decoration
                        // mapping.
                        if (string.IsNullOrEmpty(transType) || transType == "from_lego")
                        {
                            _decorationMapFromLDDToLDraw[(ldd, deco)] = ldrawID;
                        }

                        var tx = node.Attributes.GetNamedItem("tx").InnerText;
                        var ty = node.Attributes.GetNamedItem("ty").InnerText;
                        var tz = node.Attributes.GetNamedItem("tz").InnerText;
                        var ax = node.Attributes.GetNamedItem("ax").InnerText;
                        var ay = node.Attributes.GetNamedItem("ay").InnerText;
                        var az = node.Attributes.GetNamedItem("az").InnerText;
                        var angle = node.Attributes.GetNamedItem("angle").InnerText;

                        var pos = new Vector3(float.Parse(tx, CultureInfo.InvariantCulture), float.Parse(ty, CultureInfo.InvariantCulture), float.Parse(tz, CultureInfo.InvariantCulture));
                        var rot = Quaternion.AngleAxis(float.Parse(angle, CultureInfo.InvariantCulture) * Mathf.Rad2Deg,
                            new Vector3(float.Parse(ax, CultureInfo.InvariantCulture), float.Parse(ay, CultureInfo.InvariantCulture), float.Parse(az, CultureInfo.InvariantCulture)));
                        var mat = Matrix4x4.TRS(pos, rot, Vector3.one);

                        // Unlike the transformation pass, to_lego here writes both matrix maps,
                        // and from_lego writes only the pair-keyed one.
                        if (string.IsNullOrEmpty(transType) || transType == "to_lego")
                            // active mapping
                        {
                            _transformationMapFromLDDToLDraw[(ldd, ldrawID)] = mat;

                            _transformationMapFromLDD[ldrawID] = mat;
                        }
                        else if (transType == "from_lego")
                        {
                            _transformationMapFromLDDToLDraw[(ldd, ldrawID)] = mat;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log(node.OuterXml);
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
