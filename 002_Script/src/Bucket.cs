using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Studio.Application.Services;

/// <summary>
/// The parts of one palette, or of one category inside a palette, with the flags that say how the
/// palette shows them. A palette file is plain text, one entry a line:
/// header lines "#Key&lt;TAB&gt;value" (Name, Colored, Grouped, Counting, Submodel, and the favourite
/// lists FavoriteShape, FavoriteBL, FavoriteXP, FavoriteColor), then one line per part:
/// "file&lt;TAB&gt;colour[&lt;TAB&gt;qty[&lt;TAB&gt;pin[&lt;TAB&gt;name[&lt;TAB&gt;description]]]]".
/// A file with no header is read with the flags its parts imply.
/// </summary>
public class Bucket
{
    const string k_Name = "Name";
    const string k_Colored = "Colored";
    const string k_Grouped = "Grouped";
    const string k_Counting = "Counting";
    const string k_Submodel = "Submodel";
    const string k_FavoriteShape = "FavoriteShape";
    const string k_FavoriteBL = "FavoriteBL";
    const string k_FavoriteXP = "FavoriteXP";
    const string k_FavoriteColor = "FavoriteColor";

    readonly IFileSystemService _fileSystemService;
    readonly IPartInfoService _partInfoService;

    public Bucket(IFileSystemService fileSystemService, IPartInfoService partInfoService)
    {
        _fileSystemService = fileSystemService;
        _partInfoService = partInfoService;
    }

    public delegate void VoidDelegate();

    public event VoidDelegate onChange;

    public string BucketName { get; set; } = "";

    public string PalettePath { get; set; }

    public bool IsChanged { get; set; }

    public bool IsLoaded { get; set; }

    public bool IsCategory { get; set; }

    public bool IsMetaCategory { get; set; }

    public bool IsAContestPalette { get; set; }

    public bool IsASubmodelPalette { get; set; }

    public bool IsFavoriteBucket { get; set; }

    public bool IsHavingColoredBricks { get; set; }

    public bool IsUsingGroupedBrick { get; set; }

    public bool IsUsingBrickCounting { get; set; }

    public int Index { get; set; }

    public int SubIndex { get; set; }

    public List<BucketItem> AllBucketItemList { get; } = new List<BucketItem>();

    public List<int> FavoriteCategoryList_Shape { get; } = new List<int>();

    public List<KeyValuePair<int, int>> FavoriteCategoryList_BL { get; } = new List<KeyValuePair<int, int>>();

    public List<KeyValuePair<int, int>> FavoriteCategoryList_XP { get; } = new List<KeyValuePair<int, int>>();

    public List<int> FavoriteCategoryList_Color { get; } = new List<int>();

    /// <summary>
    /// True when the file exists and every part line has a file name and a colour number. A valid
    /// file's flags (coloured, grouped, counting) are taken, so a palette can be made before its
    /// parts are read.
    /// </summary>
    public bool CheckFileIsValid(string path)
    {
        return _fileSystemService.FileExists(path) && ReadFile(path, true, false);
    }

    /// <summary>
    /// Reads a palette file into this bucket. With keepName the bucket keeps the name it was given
    /// rather than the one in the file. A missing file leaves the bucket empty and not loaded; a file
    /// with a line it cannot read leaves it empty and marked not loaded, so it is not written back.
    /// </summary>
    public void loadFromLocal(string path, bool keepName)
    {
        PalettePath = path;
        if (!_fileSystemService.FileExists(path))
        {
            return;
        }

        IsLoaded = ReadFile(path, keepName, true);
        IsChanged = false;
    }

    /// <summary>
    /// Marks a bucket that is filled by code rather than from a file as loaded.
    /// </summary>
    public void loadFromCode()
    {
        AllBucketItemList.Clear();
        IsLoaded = true;
    }

    /// <summary>
    /// An item equal to one already held adds its quantity to that one. Otherwise the item joins
    /// the list: as given when createNew is set, else as a copy, so the source palette keeps its own.
    /// </summary>
    public void AddItem(BucketItem item, bool doNotify = true, bool createNew = false)
    {
        int index = AllBucketItemList.IndexOf(item);
        if (index >= 0)
        {
            AllBucketItemList[index].qty += item.qty;
        }
        else
        {
            BucketItem newItem = createNew ? item : new BucketItem
            {
                ModelFileName = item.ModelFileName,
                ColorCode = item.ColorCode,
                ModelName = item.ModelName,
                Description = item.Description,
                IsGroupRepresentative = item.IsGroupRepresentative,
                IsASubmodelItem = item.IsASubmodelItem,
                IsPin = item.IsPin,
                qty = item.qty
            };
            newItem.ParentCategory = this;
            AllBucketItemList.Add(newItem);
        }

        IsChanged = true;
        if (doNotify)
        {
            NotifyOnChanged();
        }
    }

    /// <summary>
    /// With removeAll the entry goes; otherwise its quantity drops by one and the entry goes at zero.
    /// </summary>
    public bool RemoveItem(BucketItem item, bool doNotify = true, bool removeAll = true)
    {
        int index = AllBucketItemList.IndexOf(item);
        if (index < 0)
        {
            return false;
        }

        BucketItem held = AllBucketItemList[index];
        if (removeAll || --held.qty <= 0)
        {
            AllBucketItemList.RemoveAt(index);
        }

        IsChanged = true;
        if (doNotify)
        {
            NotifyOnChanged();
        }
        return true;
    }

    /// <summary>
    /// Takes the pin state of the item into the entry held for it (Recent keeps pinned parts).
    /// </summary>
    public void UpdatePinInfo(BucketItem item)
    {
        int index = AllBucketItemList.IndexOf(item);
        if (index >= 0)
        {
            AllBucketItemList[index].IsPin = item.IsPin;
            IsChanged = true;
            NotifyOnChanged();
        }
    }

    public void Clear(bool doNotify)
    {
        AllBucketItemList.Clear();
        if (doNotify)
        {
            NotifyOnChanged();
        }
    }

    public void NotifyOnChanged()
    {
        onChange?.Invoke();
    }

    /// <summary>
    /// The text loadFromLocal reads back.
    /// </summary>
    public string WriteToString()
    {
        var builder = new StringBuilder();
        builder.Append('#').Append(k_Name).Append('\t').Append(BucketName).Append('\n');
        builder.Append('#').Append(k_Colored).Append('\t').Append(IsHavingColoredBricks ? 1 : 0).Append('\n');
        builder.Append('#').Append(k_Grouped).Append('\t').Append(IsUsingGroupedBrick ? 1 : 0).Append('\n');
        builder.Append('#').Append(k_Counting).Append('\t').Append(IsUsingBrickCounting ? 1 : 0).Append('\n');
        builder.Append('#').Append(k_Submodel).Append('\t').Append(IsASubmodelPalette ? 1 : 0).Append('\n');
        builder.Append('#').Append(k_FavoriteShape).Append('\t').Append(string.Join(",", FavoriteCategoryList_Shape)).Append('\n');
        builder.Append('#').Append(k_FavoriteBL).Append('\t').Append(JoinPairs(FavoriteCategoryList_BL)).Append('\n');
        builder.Append('#').Append(k_FavoriteXP).Append('\t').Append(JoinPairs(FavoriteCategoryList_XP)).Append('\n');
        builder.Append('#').Append(k_FavoriteColor).Append('\t').Append(string.Join(",", FavoriteCategoryList_Color)).Append('\n');
        foreach (BucketItem item in AllBucketItemList)
        {
            builder.Append(item.ModelFileName).Append('\t').Append(item.ColorCode).Append('\t').Append(item.qty)
                .Append('\t').Append(item.IsPin ? 1 : 0).Append('\t').Append(Clean(item.ModelName))
                .Append('\t').Append(Clean(item.Description)).Append('\n');
        }
        return builder.ToString();
    }

    bool ReadFile(string path, bool keepName, bool loadItems)
    {
        var items = new List<BucketItem>();
        bool hasHeaderFlags = false;
        foreach (string line in _fileSystemService.ReadAllLines(path))
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }

            if (line.StartsWith("#"))
            {
                hasHeaderFlags |= ReadHeader(line.Substring(1), keepName);
                continue;
            }

            BucketItem item = ParseItem(line);
            if (item == null)
            {
                return false;
            }
            items.Add(item);
        }

        if (!hasHeaderFlags)
        {
            foreach (BucketItem item in items)
            {
                IsHavingColoredBricks |= item.ColorCode != 16;
                IsUsingBrickCounting |= item.qty > 0;
            }
        }

        if (loadItems)
        {
            AllBucketItemList.Clear();
            foreach (BucketItem item in items)
            {
                AddItem(item, false, true);
            }
        }
        return true;
    }

    bool ReadHeader(string header, bool keepName)
    {
        string[] fields = header.Split('\t');
        string value = fields.Length > 1 ? fields[1].Trim() : "";
        switch (fields[0].Trim())
        {
            case k_Name:
                if (!keepName && value.Length > 0)
                {
                    BucketName = value;
                }
                return false;
            case k_Colored:
                IsHavingColoredBricks = value == "1";
                return true;
            case k_Grouped:
                IsUsingGroupedBrick = value == "1";
                return true;
            case k_Counting:
                IsUsingBrickCounting = value == "1";
                return true;
            case k_Submodel:
                IsASubmodelPalette = value == "1";
                return true;
            case k_FavoriteShape:
                ReadNumbers(value, FavoriteCategoryList_Shape);
                return false;
            case k_FavoriteBL:
                ReadPairs(value, FavoriteCategoryList_BL);
                return false;
            case k_FavoriteXP:
                ReadPairs(value, FavoriteCategoryList_XP);
                return false;
            case k_FavoriteColor:
                ReadNumbers(value, FavoriteCategoryList_Color);
                return false;
            default:
                return false;
        }
    }

    BucketItem ParseItem(string line)
    {
        string[] fields = line.Split('\t');
        if (fields.Length < 2 || fields[0].Trim().Length == 0 || !int.TryParse(fields[1], out int colorCode))
        {
            return null;
        }

        var item = new BucketItem
        {
            ModelFileName = fields[0].Trim(),
            ColorCode = colorCode
        };
        if (fields.Length > 2 && int.TryParse(fields[2], out int qty))
        {
            item.qty = qty;
        }
        item.IsPin = fields.Length > 3 && fields[3] == "1";

        // Parts listed without a name or description take them from the parts catalogue.
        var info = _partInfoService?.GetFirstMappingInfoFromLDraw(item.ModelFileName);
        item.ModelName = fields.Length > 4 && fields[4].Length > 0 ? fields[4] : info?.BLItemNo ?? Path.GetFileNameWithoutExtension(item.ModelFileName);
        item.Description = fields.Length > 5 && fields[5].Length > 0 ? fields[5] : info?.Description ?? "";
        return item;
    }

    static string Clean(string text)
    {
        return (text ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
    }

    static string JoinPairs(List<KeyValuePair<int, int>> pairs)
    {
        var parts = new List<string>();
        foreach (var pair in pairs)
        {
            parts.Add(pair.Key + ":" + pair.Value);
        }
        return string.Join(",", parts);
    }

    static void ReadNumbers(string value, List<int> list)
    {
        list.Clear();
        foreach (string token in value.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            if (int.TryParse(token, out int number))
            {
                list.Add(number);
            }
        }
    }

    static void ReadPairs(string value, List<KeyValuePair<int, int>> list)
    {
        list.Clear();
        foreach (string token in value.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] pair = token.Split(':');
            if (pair.Length == 2 && int.TryParse(pair[0], out int key) && int.TryParse(pair[1], out int sub))
            {
                list.Add(new KeyValuePair<int, int>(key, sub));
            }
        }
    }
}
