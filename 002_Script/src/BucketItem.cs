/*
 * Represents one palette entry: a part file, an LDraw colour code and the text used for display
 * and search. Equality and the cached hash are both built from the model file name, the colour
 * code and the group-representative flag, and the setters of those three recompute the hash.
 * Setting Description rebuilds two derived values: a count of each number in the text, and the
 * list of sizes found in "N x M" patterns. isValidForNumberCount compares a query's number counts
 * against the first of these. Colour code 16 means the current colour, and the copy constructor
 * turns it into the building palette's concrete colour.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Studio.Application.Services;
using Studio.DataModel.Info;

public class BucketItem
{
    string description = "";
    string modelFileName = "";
    string modelName = "";
    int colorCode;
    string descriptionLowerCase;
    /// <summary>
    /// Cached hash. It stays 0 until one of the three hashed setters runs, because the default
    /// constructor writes its fields directly.
    /// </summary>
    int hashCode;
    bool m_IsExpanding;
    StudioColor m_StudoiColor;
    Dictionary<string, int> numberCountMap;
    List<int> numberList;

    /// <summary>
    /// Set the values when copying bucket items from a palette to the palette preview panel
    /// </summary>
    public BucketItem()
    {
        colorCode = 16;
        hashCode = 0;
    }

    /// <summary>
    /// Set the values when copying bucket items from the palette preview panel to the builder palette
    /// </summary>
    public BucketItem(BucketItem other)
    {
        Description = other.Description;
        if (other.ColorCode == 16) // 16 is CurrentColor
        {
            ColorCode = BLStudio.Instance.BuildingPaletteColor.Value.LDrawColorCode;
        }
        else
        {
            ColorCode = other.ColorCode;
        }
        // Counts, usage, parent category, expansion state and the change callback are not copied,
        // so the copy starts with their defaults.
        modelName = other.modelName;
        ModelFileName = other.ModelFileName;
        IsGroupRepresentative = other.IsGroupRepresentative;
        IsASubmodelItem = other.IsASubmodelItem;
        IsPin = other.IsPin;
    }


    public int qty { get; set; }

    public int usedQty { get; set; }

    public Bucket ParentCategory { get; set; }

    /// <summary>
    /// Changing this value, ColorCode or IsGroupRepresentative changes the hash. An item already
    /// stored in a HashSet or used as a dictionary key would then still sit under its old hash.
    /// </summary>
    public string ModelFileName
    {
        get { return modelFileName; }
        set
        {
            modelFileName = value;
            updateHashCode();
        }
    }

    public string ModelName
    {
        get { return modelName; }
        set
        {
            modelName = value;
            // Null is stored as an empty string, so later string use never sees null.
            if (modelName == null)
            {
                modelName = "";
            }
        }
    }

    public string Description
    {
        get { return description; }
        set
        {
            description = value;
            if (description == null)
            {
                description = "";
            }
            // All three caches are cleared before the rebuild because updateNumberCountMap only
            // fills a cache that is null; otherwise counts from the old text would remain. The
            // lower-case copy is rebuilt on its next read.
            descriptionLowerCase = null;
            numberCountMap = null;
            numberList = null;
            updateNumberCountMap();
        }
    }

    /// <summary>
    /// Lower-cased copy made on first read and kept until Description changes. ToLower uses the
    /// current culture.
    /// </summary>
    public string DescriptionLowerCase
    {
        get
        {
            if (descriptionLowerCase == null)
            {
                if (description == null || description == "")
                {
                    descriptionLowerCase = "";
                }
                else
                {
                    descriptionLowerCase = description.ToLower();
                }
            }
            return descriptionLowerCase;
        }
    }

    /// <summary>
    /// Maps each run of digits in the description to how often it occurs. For example, "Plate 2 x
    /// 2" gives {"2": 2}, and "Brick 1 x 2 x 3" gives {"1": 1, "2": 1, "3": 1}.
    /// </summary>
    public Dictionary<string, int> NumberCountMap
    {
        get
        {
            if (numberCountMap == null)
            {
                updateNumberCountMap();
            }
            return numberCountMap;
        }
    }
    public List<int> NumberList
    {
        get
        {
            if (numberList == null)
            {
                updateNumberCountMap();
            }
            return numberList;
        }
    }

    bool isGroupRepresentative;
    public bool IsGroupRepresentative
    {
        get { return isGroupRepresentative; }
        set
        {
            isGroupRepresentative = value;
            updateHashCode();
        }
    }
    public bool IsASubmodelItem { get; set; }
    public bool IsPin { get; set; }

    /// <summary>
    /// The callback fires only on an actual change, so setting the same value twice notifies once.
    /// </summary>
    public bool IsExpanding
    {
        get { return m_IsExpanding; }
        set
        {
            if (m_IsExpanding != value)
            {
                m_IsExpanding = value;
                if (onCollapsingStateChanged != null)
                {
                    onCollapsingStateChanged.Invoke();
                }
            }
        }
    }

    public delegate void VoidDelegate();
    /// <summary>
    /// Public delegate field: assigning to it replaces any earlier handler, and null means no
    /// notification is sent.
    /// </summary>
    public VoidDelegate onCollapsingStateChanged;

    public bool IsUsingCurrentColor => ColorCode == 16;

    public int ColorCode
    {
        get { return colorCode; }
        set
        {
            colorCode = value;
            m_StudoiColor = null;
            updateHashCode();
        }
    }

    public StudioColor StudioColor
    {
        get
        {
            if (colorCode == 16) // Current Color has no designated StudioColor.
            {
                return null;
            }
            else
            {
                // The colour is looked up once and then cached. Setting ColorCode clears this
                // cache, so the colour is looked up again for the new code.
                if (m_StudoiColor == null)
                {
                    m_StudoiColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
                }
                return m_StudoiColor;
            }
        }
    }

    /// <summary>
    /// Returns true when every number in the query occurs in this description at least as often. A
    /// query of {"2": 2} passes for "Plate 2 x 2" but fails for "Brick 2 x 4", where "2" occurs
    /// once. An empty query always passes.
    /// </summary>
    public bool isValidForNumberCount(Dictionary<string, int> numCountMap)
    {
        int symNumb;
        foreach (string num in numCountMap.Keys)
        {
            // This reads through the NumberCountMap getter, which builds the map when it is
            // not yet filled.
            if (NumberCountMap.TryGetValue(num, out symNumb))
            {
                if (numCountMap[num] > symNumb)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    void updateNumberCountMap()
    {
        if (numberCountMap == null)
        {
            numberCountMap = new Dictionary<string, int>();
            var matches = Regex.Matches(Description, @"\d+");
            int num = 0;
            foreach (Match item in matches)
            {
                var key = item.Value;
                if (numberCountMap.TryGetValue(key, out num))
                {
                    numberCountMap[key] = num + 1;
                }
                else
                {
                    numberCountMap[key] = 1;
                }
            }
        }

        // generate the number list like 1 x 2 -> [1, 2]
        if (numberList == null)
        {
            numberList = new List<int>();
            // Each "N x M" match is split on 'x', and each part is trimmed and parsed: "2 x 4"
            // becomes ["2 ", " 4"] and then [2, 4]. When the text has several matches, they are
            // appended in order.
            var shapes = Regex.Matches(Description, @"\d+ x \d+|\d+ x \d+ x \d+");
            foreach (var s in shapes)
            {
                string[] sizes = s.ToString().Split('x');
                foreach (var size in sizes)
                {
                    numberList.Add(Int32.Parse(size.Trim()));
                }
            }
        }
    }

    void updateHashCode()
    {
        // The hash is recomputed when the file name, colour or IsGroupRepresentative changes.
        hashCode = (modelFileName + "_" + colorCode + "_" + IsGroupRepresentative).GetHashCode();
    }

    /// <summary>
    /// Compares the same three values the cached hash is built from. The ModelFileName comparison
    /// is case-sensitive.
    /// </summary>
    public override bool Equals(object obj)
    {
        BucketItem n2 = obj as BucketItem;
        return ModelFileName.Equals(n2.ModelFileName) && ColorCode == n2.ColorCode && IsGroupRepresentative == n2.IsGroupRepresentative;
    }

    /// <summary>
    /// Returns the cached value without recomputing it; the value reflects the fields as they were
    /// at the last hashed setter call.
    /// </summary>
    public override int GetHashCode()
    {
        return hashCode;
    }
}
