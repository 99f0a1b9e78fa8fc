/*
 * Builds the color tables from two files in the app's data folder. The first is a JSON list of
 * official colors. The second is a tab-separated mapping of each color's codes across numbering
 * schemes. Initialize loads the mapping, joins each official color to a mapping row by its LDD
 * code, and stores the result as StudioColor entries keyed by LDraw code. After that it builds
 * color families. The constructor only stores paths and publishes this object as
 * IColorLibrary.Instance, so the tables stay empty until Initialize runs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Zenject;
using System.IO;
using Script.Supports;
using UnityEngine;
using StudioPath = Script.Supports.StudioPath;

public class PartnerColorLibrary : Script.Supports.BaseColorLibrary, IInitializable
{
    /// <summary>
    /// Both definition files are read from this subfolder of the app directory.
    /// </summary>
    private const string DataFolder = "data";
    private const string OfficialColorDefinitionFile = "OfficialColorDefinition.json";
    private const string StudioColorDefinitionFile = "StudioColorDefinition.txt";

    private readonly string StudioAppFolderPath;
    private readonly IFileSystemService _fileSystemService;

    public PartnerColorLibrary(StudioPath.AppDirectory studioAppDirectoryPath,
        StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory, IFileSystemService fileSystemService)
    {
        StudioAppFolderPath = studioAppDirectoryPath.Path;
        // This path in the cached application data directory is only assigned here and is not read
        // in this class.
        CachedCustomColorDefinitionFilePath = Path.Combine(cachedApplicationDataDirectory.Path, OfficialColorDefinitionFile);
        _fileSystemService = fileSystemService;

        // The instance is published during construction, so callers can reach it before Initialize
        // has filled anything.
        IColorLibrary.Instance = this;
    }

    public void Initialize()
    {
        // Color families are generated after loading so they see the filled tables.
        LoadOfficialColorDefinition();
        GenerateColorFamily();
    }

    private readonly List<ColorMappingInfo> _colorMapping = new List<ColorMappingInfo>();
    /// <summary>
    /// Maps a studio color code to the group index in column 11 of the mapping file.
    /// </summary>
    private Dictionary<int, int> groupLookup = new Dictionary<int, int>();

    /// <summary>
    /// Load official color definition from file description in the outer app
    /// </summary>
    private void LoadOfficialColorDefinition()
    {
        // The library is marked loaded before any early return. A missing or empty file therefore
        // leaves a loaded but empty LDraw table.
        IsLoaded = true;

        m_ldrawColorTableByCode.Clear();

        string officialDefinitionFilePath = Path.Combine(StudioAppFolderPath, DataFolder, OfficialColorDefinitionFile);
        if (!_fileSystemService.FileExists(officialDefinitionFilePath))
        {
           return;
        }

        string officialDefinitionBytes = _fileSystemService.ReadAllText(officialDefinitionFilePath);
        if (string.IsNullOrEmpty(officialDefinitionBytes))
        {
            return;
        }

        // The expected shape is {"response": {"items": [...]}}. Malformed JSON makes Parse throw,
        // and nothing here catches it.
        JObject colorJO = JObject.Parse(officialDefinitionBytes);
        JToken responseJO = colorJO["response"];
        if (responseJO == null)
        {
            return;
        }

        JToken itemJO = responseJO["items"];
        if (itemJO == null)
        {
            return;
        }

        List<PartnerColor> partnerColors = new List<PartnerColor>();
        foreach (JToken jt in itemJO)
        {
            PartnerColor pc = jt.ToObject<PartnerColor>();
            partnerColors.Add(pc);

            // A color is active only if it is in the portfolio and its name has no "legacy" in any
            // letter case.
            pc.isActive = pc.inPortfolio && !pc.name.Contains("legacy", StringComparison.CurrentCultureIgnoreCase);
        }

        // The mapping must be loaded here because the join below reads the LDD map that this call
        // replaces.
        LoadMappingData();

        string missingList = string.Empty;

        foreach (PartnerColor pc in partnerColors)
        {
            ColorMappingInfo colorMappingInfo;
            // An official colorId is looked up as an LDD code. Colors with no mapping row are
            // collected for the log, and inactive ones are tagged.
            if (!m_colorMappingMapFromLDD.TryGetValue(pc.colorId, out colorMappingInfo))
            {
                missingList += $"{pc.colorId} - {pc.name}{(pc.isActive ? "" : " (INACTIVE)")}\n";
                continue;
            }

            // override lddColorName
            colorMappingInfo.lddColorName = pc.name;

            // Codes come from the mapping row and the name comes from the JSON. The name is also
            // written back into the shared mapping entry.
            var studioColor = new Studio.DataModel.Info.StudioColor()
            {
                // set values from color in file
                ColorCode = colorMappingInfo.studioColorCode,
                BLColorID = colorMappingInfo.blColorId,
                LDrawColorCode = colorMappingInfo.ldrawColorCode,
                LDDColorCode = colorMappingInfo.lddColorCode,
                // set values from official color definition json
                ColorName = pc.name,
            };
            // Channels from 0 to 255 are scaled to 0 to 1, so r = 255 becomes 1.0.
            studioColor.SetRGBByFloatArray(new float[] { pc.rgba.r / 255f, pc.rgba.g / 255f, pc.rgba.b / 255f }, false);
            studioColor.RGBColor = new RGBColor(studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2]);
            studioColor.Alpha = pc.rgba.a / 255f;
            studioColor.IsShowOnColorPalette = true;
            // Inactive colors still appear on the palette, but they are flagged as custom colors.
            studioColor.IsCustomColor = !pc.isActive;

            // set category name
            if (pc.materialType.Equals("Standard", StringComparison.CurrentCultureIgnoreCase))
                studioColor.CategoryName = "Solid Colors";
            else if (pc.materialType.Equals("Transparent", StringComparison.CurrentCultureIgnoreCase))
                studioColor.CategoryName = "Transparent Colors";
            else if (pc.materialType.Equals("Glitter", StringComparison.CurrentCultureIgnoreCase))
                studioColor.CategoryName = "Glitter Colors";
            else if (pc.materialType.Equals("Metallic", StringComparison.CurrentCultureIgnoreCase))
                studioColor.CategoryName = "Metallic Colors";
            else if (pc.materialType.Equals("Illumination", StringComparison.CurrentCultureIgnoreCase))
                studioColor.CategoryName = "Milky Colors";
            else if (pc.materialType.Equals("Lacquered", StringComparison.CurrentCultureIgnoreCase))
                studioColor.CategoryName = "Chrome Colors";
            else if (pc.materialType.Equals("Opalescent", StringComparison.CurrentCultureIgnoreCase))
                studioColor.CategoryName = "Pearl Colors";
            else
                throw new Exception($"Unknown material type: {pc.materialType}");
            // The category index comes from the name chosen above. An unknown material type throws
            // before this point and stops the whole load.
            studioColor.CategoryIndex = ColorUtils.IndexOfCategoryName(studioColor.CategoryName);

            //set color group index
            studioColor.ColorGroupIndex = groupLookup.GetValueOrDefault(studioColor.ColorCode, -1);

            // TryAdd keeps the first color for each LDraw code, so later duplicates are dropped
            // without notice.
            m_ldrawColorTableByCode.TryAdd(studioColor.LDrawColorCode, studioColor);
            m_colorTableByCode.TryAdd(studioColor.LDrawColorCode, new Color(
                studioColor.RGBValue[0],
                studioColor.RGBValue[1],
                studioColor.RGBValue[2],
                studioColor.Alpha));
        }

        Debug.Log("Listing missing colors:");
        Debug.Log(missingList);
    }

    /// <summary>
    /// Rebuilds the mapping list, the group lookup and the four lookup maps from scratch. If the
    /// file is missing the maps stay empty, and every official color then lands in the missing
    /// list.
    /// </summary>
    private void LoadMappingData()
    {
        _colorMapping.Clear();
        groupLookup.Clear();

        m_colorMappingMapFromLDD = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromBL = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromLDraw = new Dictionary<int, ColorMappingInfo>();
        m_colorMappingMapFromStudio = new Dictionary<int, ColorMappingInfo>();

        string studioDefinitionFilePath = Path.Combine(StudioAppFolderPath, DataFolder, StudioColorDefinitionFile);
        if (!_fileSystemService.FileExists(studioDefinitionFilePath))
        {                   
            return;
        }

        string[] lines = _fileSystemService.ReadAllLines(studioDefinitionFilePath);

        // assume first line is column names, thus ignore first line.
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i];
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }

            // Each row needs at least 12 tab-separated columns. Column 0 is the studio code, 1 the
            // BL id, 2 the LDraw code, 3 the LDD code, 4 to 7 the names and 11 the group.
            string[] elements = line.Split("\t");

            // Rows with an empty BL column are skipped.
            if (elements[1] == "")
            {
                // This color does not exist in Studio yet, no need to load it.
                continue;
            }

            // int.Parse throws on a non-numeric code, and that aborts Initialize.
            _colorMapping.Add(new ColorMappingInfo()
            {
                studioColorCode = int.Parse(elements[0]),
                blColorId = string.IsNullOrEmpty(elements[1]) ? 0 : int.Parse(elements[1]),
                ldrawColorCode = int.Parse(elements[2]),
                lddColorCode = string.IsNullOrEmpty(elements[3]) ? 0 : int.Parse(elements[3]),
                studioColorName = elements[4],
                blColorName = elements[5],
                ldrawColorName = elements[6],
                lddColorName = elements[7],
            });

            // The first group seen for a studio code is kept.
            groupLookup.TryAdd(_colorMapping[_colorMapping.Count - 1].studioColorCode, int.Parse(elements[11]));
        }

        // On a duplicate key in any map the first row wins. All rows with a blank LDD column share
        // key 0.
        foreach (ColorMappingInfo colorMappingInfo in _colorMapping)
        {
            m_colorMappingMapFromLDD.TryAdd(colorMappingInfo.lddColorCode, colorMappingInfo);
            m_colorMappingMapFromBL.TryAdd(colorMappingInfo.blColorId, colorMappingInfo);
            m_colorMappingMapFromLDraw.TryAdd(colorMappingInfo.ldrawColorCode, colorMappingInfo);
            m_colorMappingMapFromStudio.TryAdd(colorMappingInfo.studioColorCode, colorMappingInfo);
        }
    }

    /// <summary>
    /// Returns true without reading any user file.
    /// </summary>
    public override bool LoadCustomColorDefinitionFromUserLocalPaths()
    {
        // Always load default LEGO colors appearance, no matter the global switch value is.
        return true;
    }

}
