/*
 * Keeps a palette's root bucket as the one source of parts and derives two indexes from it: shape
 * buckets in a list and colour buckets keyed by colour code. The constructor copies flags from the
 * initialisation data onto the root bucket. InitPalette must run before any categories exist; it
 * reads the file or the catalogue, then calls UpdateCache. Item changes go to the root bucket
 * first, and when notification is asked for, every category is rebuilt before onChanged fires.
 * Categories are rebuilt rather than patched, so a category bucket held from earlier is stale
 * after a rebuild.
 */
using System.Collections.Generic;
using System.IO;
using Script.Bucket;
using Studio.Application.Services;

/// <summary>
/// A palette: its root bucket, which holds the parts and is what the palette file stores, and the
/// categories built from it (one per shape, the first word of the description, and one per colour).
/// The main palette fills itself from the parts catalogue and leaves out the hidden parts.
/// </summary>
public class BrickPalette
{
    readonly Bucket_Factory _bucketFactory;
    readonly IPartInfoService _partInfoService;
    readonly BrickPaletteInitializationData _data;
    /// <summary>
    /// Shape categories are kept in the order first met, then sorted by name in UpdateCache. Each
    /// one's Index is its 1-based position.
    /// </summary>
    readonly List<Bucket> _categories = new List<Bucket>();
    /// <summary>
    /// Colour categories, keyed by colour code. A category's Index is the colour code itself, not a
    /// position.
    /// </summary>
    readonly Dictionary<int, Bucket> _colorCategories = new Dictionary<int, Bucket>();

    public BrickPalette(Bucket rootBucket, BrickPaletteInitializationData data, Bucket_Factory bucketFactory, IPartInfoService partInfoService)
    {
        _bucketFactory = bucketFactory;
        _partInfoService = partInfoService;
        _data = data;
        RootBucket = rootBucket;
        rootBucket.BucketName = data.PaletteName;
        rootBucket.IsCategory = data.IsCategory;
        rootBucket.IsMetaCategory = data.IsMetaCategory;
        // These four flags use |=, so the data can switch a flag on but never off; the three
        // assignments above overwrite instead.
        rootBucket.IsAContestPalette |= data.IsAContestPalette;
        rootBucket.IsHavingColoredBricks |= data.EnableBrickColors;
        rootBucket.IsUsingGroupedBrick |= data.EnableGrouping;
        rootBucket.IsUsingBrickCounting |= data.EnableBrickCounting;
        // A null path keeps whatever path the bucket already has.
        if (data.PaletteFilePath != null)
        {
            rootBucket.PalettePath = data.PaletteFilePath;
        }
        // Forcing IsLoaded stops InitPalette from reading the palette file.
        if (data.ForceToSetLoaded)
        {
            rootBucket.IsLoaded = true;
        }
        if (data.ForceToSetModified)
        {
            rootBucket.IsChanged = true;
        }
    }

    public delegate void VoidDelegate();

    public event VoidDelegate onChanged;

    public event VoidDelegate onCategoryChanged;

    public Bucket RootBucket { get; }

    public string Name => RootBucket.BucketName;

    public bool IsPaletteReady { get; private set; }

    public bool IsTheMasterPalette => _data.IsTheMainPalette;

    public bool IsCategory => RootBucket.IsCategory;

    public bool IsCustomPalette => _data.IsCustomPalette;

    public bool IsForCustomBricks => _data.IsForCustomBricks;

    public bool IsMyCollectionPalette => _data.IsMyCollectionPalette;

    public bool IsAContestPalette => RootBucket.IsAContestPalette;

    public int Capacity => _data.Capacity;

    public bool IsASubmodelPalette
    {
        get => RootBucket.IsASubmodelPalette;
        set => RootBucket.IsASubmodelPalette = value;
    }

    public bool IsHavingColoredBricks
    {
        get => RootBucket.IsHavingColoredBricks;
        set => RootBucket.IsHavingColoredBricks = value;
    }

    public bool IsUsingBrickCounting => RootBucket.IsUsingBrickCounting;

    public bool IsUsingGroupedBrick => RootBucket.IsUsingGroupedBrick;

    public List<BucketItem> AllBucketItemList => RootBucket.AllBucketItemList;

    /// <summary>
    /// Model file names the categories leave out (the main palette's hidden parts).
    /// </summary>
    public HashSet<string> HiddenPartFileNameSet { get; set; }

    /// <summary>
    /// Shape categories in order, then colour categories by colour code.
    /// </summary>
    public IReadOnlyList<Bucket> Categories => _categories;

    public IReadOnlyDictionary<int, Bucket> ColorCategories => _colorCategories;

    /// <summary>
    /// A file palette that was never read is read now; the main palette takes every part of the
    /// catalogue once. Then the categories are built.
    /// </summary>
    public void InitPalette()
    {
        // The IsLoaded flag ensures the file is read only once, and a bucket without a path is
        // skipped.
        if (!RootBucket.IsLoaded && RootBucket.PalettePath != null)
        {
            RootBucket.loadFromLocal(RootBucket.PalettePath, true);
        }

        // The catalogue fill runs only when the main palette is empty, so a main palette that
        // already has items is kept as it is.
        if (IsTheMasterPalette && RootBucket.AllBucketItemList.Count == 0)
        {
            foreach (string blItemNo in _partInfoService.GetKnownBLItemNos())
            {
                var info = _partInfoService.GetFirstMappingInfoFromBLItemNo(blItemNo);
                // Entries without a mapping or without an LDraw number have no model file and are
                // skipped.
                if (info == null || string.IsNullOrEmpty(info.LDrawItemNo))
                {
                    continue;
                }
                // Example: LDraw number "3001" becomes "3001.dat", while "3001.dat" is kept
                // unchanged.
                var fileName = info.LDrawItemNo.EndsWith(".dat") ? info.LDrawItemNo : info.LDrawItemNo + ".dat";
                // No category work happens per item; UpdateCache builds the categories once, after
                // the loop.
                RootBucket.AddItem(new BucketItem { ModelFileName = fileName, ModelName = info.BLItemNo, Description = info.Description }, false, true);
            }
            // The catalogue fill is not a user edit, so the bucket is marked unchanged afterwards.
            RootBucket.IsChanged = false;
        }

        // No code in this class sets IsPaletteReady back to false.
        IsPaletteReady = true;
        UpdateCache();
    }

    /// <summary>
    /// With doNotify false, categories are not rebuilt, so a caller adding many items should call
    /// UpdateCache or ReloadPalette afterwards.
    /// </summary>
    public void AddItem(BucketItem item, bool doNotify = true, bool createNew = false)
    {
        // A palette with a capacity (Recent) keeps the last used parts first.
        if (Capacity > 0)
        {
            // Removing the item first lets a part already present move to the front rather than
            // appear twice.
            RootBucket.RemoveItem(item, false);
            RootBucket.AddItem(item, false, createNew);
            var list = RootBucket.AllBucketItemList;
            // The new item is taken from the end of the list and moved to index 0. Example:
            // [A,B,C] plus D gives [A,B,C,D], then [D,A,B,C].
            list.Insert(0, list[list.Count - 1]);
            list.RemoveAt(list.Count - 1);
            // Example: with Capacity 3, [D,A,B,C] is trimmed to [D,A,B], dropping the oldest
            // entry.
            if (list.Count > Capacity)
            {
                list.RemoveRange(Capacity, list.Count - Capacity);
            }
        }
        else
        {
            RootBucket.AddItem(item, false, createNew);
        }

        if (doNotify)
        {
            UpdateCache();
            NotifyChanged();
        }
    }

    public void RemoveItem(BucketItem item, bool doNotify = true, bool removeAll = true)
    {
        RootBucket.RemoveItem(item, false, removeAll);
        if (doNotify)
        {
            UpdateCache();
            NotifyChanged();
        }
    }

    /// <summary>
    /// Empties the categories directly instead of calling UpdateCache. When doNotify is true it
    /// fires onChanged but not onCategoryChanged.
    /// </summary>
    public void Clear(bool doNotify)
    {
        RootBucket.Clear(false);
        _categories.Clear();
        _colorCategories.Clear();
        if (doNotify)
        {
            NotifyChanged();
        }
    }

    /// <summary>
    /// After UpdateCache every shape Index is unique, so at most one category is yielded. Colour
    /// categories are not searched.
    /// </summary>
    public IEnumerable<Bucket> GetSubCategories(int index)
    {
        foreach (Bucket category in _categories)
        {
            if (category.Index == index)
            {
                yield return category;
            }
        }
    }

    public void AddItemToCategories(BucketItem item, bool doNotify)
    {
        // Hidden parts never reach a category but stay in the root bucket, so WriteToString still
        // includes them.
        if (HiddenPartFileNameSet != null && HiddenPartFileNameSet.Contains(item.ModelFileName))
        {
            return;
        }

        // Each item goes to exactly one shape category; with coloured bricks on, it also goes to
        // the colour category of its ColorCode.
        ShapeCategory(item).AddItem(item, false, true);
        if (IsHavingColoredBricks)
        {
            ColorCategory(item.ColorCode).AddItem(item, false, true);
        }
        if (doNotify)
        {
            NotifyCategoryChanged();
        }
    }

    /// <summary>
    /// Removes the item from every category without rebuilding or notifying. Categories left empty
    /// stay until the next UpdateCache.
    /// </summary>
    public void RemoveItemFromCategories(BucketItem item)
    {
        foreach (Bucket category in _categories)
        {
            category.RemoveItem(item, false);
        }
        foreach (Bucket category in _colorCategories.Values)
        {
            category.RemoveItem(item, false);
        }
    }

    /// <summary>
    /// Builds the categories again from the root bucket.
    /// </summary>
    public void UpdateCache()
    {
        // Clearing both indexes first means category objects from before this call are dropped,
        // not updated.
        _categories.Clear();
        _colorCategories.Clear();
        foreach (BucketItem item in RootBucket.AllBucketItemList)
        {
            AddItemToCategories(item, false);
        }

        // Sorting is ordinal and case-sensitive, so "Tile" sorts before "brick". Only shape
        // categories and their items are sorted.
        if (!_data.ForceToIgnoreSorting)
        {
            _categories.Sort((x, y) => string.CompareOrdinal(x.BucketName, y.BucketName));
            foreach (Bucket category in _categories)
            {
                category.AllBucketItemList.Sort((x, y) => string.CompareOrdinal(x.Description, y.Description));
            }
        }

        // Indexes are renumbered 1..n after sorting, because ShapeCategory numbered them in
        // insertion order.
        for (int i = 0; i < _categories.Count; i++)
        {
            _categories[i].Index = i + 1;
        }
    }

    /// <summary>
    /// Rebuilds and fires both events, unlike AddItem and RemoveItem, which fire only onChanged.
    /// </summary>
    public void ReloadPalette()
    {
        UpdateCache();
        NotifyChanged();
        NotifyCategoryChanged();
    }

    public void NotifyChanged()
    {
        // The root bucket's own notification runs before the onChanged subscribers are called.
        RootBucket.NotifyOnChanged();
        onChanged?.Invoke();
    }

    public void NotifyCategoryChanged()
    {
        onCategoryChanged?.Invoke();
    }

    /// <summary>
    /// The palette file's text, which Bucket.loadFromLocal reads back.
    /// </summary>
    public string WriteToString()
    {
        return RootBucket.WriteToString();
    }

    Bucket ShapeCategory(BucketItem item)
    {
        string description = item.Description.Trim();
        int space = description.IndexOf(' ');
        // Example: "  Brick 2 x 4 " goes to category "Brick", and a one-word description is its
        // own category. An empty description falls back to the file name, so "3001.dat" gives
        // "3001".
        string shape = description.Length == 0 ? Path.GetFileNameWithoutExtension(item.ModelFileName) : space > 0 ? description.Substring(0, space) : description;
        // Names are matched exactly and case-sensitively, so "brick" and "Brick" become two
        // categories.
        foreach (Bucket category in _categories)
        {
            if (category.BucketName == shape)
            {
                return category;
            }
        }

        Bucket newCategory = NewCategory(shape);
        // This Index is only provisional; UpdateCache renumbers the categories after sorting.
        newCategory.Index = _categories.Count + 1;
        newCategory.SubIndex = 1;
        _categories.Add(newCategory);
        return newCategory;
    }

    Bucket ColorCategory(int colorCode)
    {
        if (!_colorCategories.TryGetValue(colorCode, out Bucket category))
        {
            category = NewCategory(colorCode.ToString());
            category.Index = colorCode;
            _colorCategories.Add(colorCode, category);
        }
        return category;
    }

    /// <summary>
    /// Categories copy the palette's colour and counting flags when created, so a later change to
    /// IsHavingColoredBricks reaches them only after a rebuild.
    /// </summary>
    Bucket NewCategory(string name)
    {
        Bucket category = _bucketFactory.Create();
        category.BucketName = name;
        category.IsCategory = true;
        category.IsLoaded = true;
        category.IsHavingColoredBricks = IsHavingColoredBricks;
        category.IsUsingBrickCounting = IsUsingBrickCounting;
        return category;
    }
}
