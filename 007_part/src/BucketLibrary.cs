using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The palettes as the older palette views see them: each palette by its root bucket, and the
/// building palette's categories by palette mode (shape and BL/XP by category index, colour by
/// colour code). It reads the palette database and holds no palettes of its own.
/// </summary>
public class BucketLibrary
{
    public delegate void VoidDelegate();

    private readonly PaletteDataBase _paletteDataBase;

    public BucketLibrary(PaletteDataBase paletteDataBase)
    {
        _paletteDataBase = paletteDataBase;
        Instance = this;
        ReloadCategoryForDefaultSortingIndex();
    }

    public static BucketLibrary Instance { get; private set; }

    public event VoidDelegate onCurrentPaletteChanged;

    public IEnumerable<Bucket> Palettes => _paletteDataBase.Palettes.Select(palette => palette.RootBucket);

    public Bucket MasterPalette => _paletteDataBase.MasterPalette?.RootBucket;

    public Bucket Recent => _paletteDataBase.Recent?.RootBucket;

    public Bucket NewParts => _paletteDataBase.NewParts?.RootBucket;

    /// <summary>
    /// The building palette's root bucket. Setting it makes that bucket's palette the building
    /// palette and rebuilds the category maps.
    /// </summary>
    public Bucket CurrentPalette
    {
        get => _paletteDataBase.ActiveBuildingPalette?.RootBucket;
        set
        {
            _paletteDataBase.ActiveBuildingPalette = _paletteDataBase.Palettes.FirstOrDefault(palette => palette.RootBucket == value);
            ReloadCategoryForDefaultSortingIndex();
            onCurrentPaletteChanged?.Invoke();
        }
    }

    public List<Bucket> CategoriesForBLMode { get; } = new List<Bucket>();

    public List<Bucket> CategoriesForXPMode { get; } = new List<Bucket>();

    public Dictionary<int, Bucket> indexToCategoryDicForShapeMode { get; } = new Dictionary<int, Bucket>();

    public Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDicForBLMode { get; } = new Dictionary<int, Dictionary<int, Bucket>>();

    public Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDicForXPMode { get; } = new Dictionary<int, Dictionary<int, Bucket>>();

    public Dictionary<int, Bucket> colorCodeToCategoryDicForColorMode { get; } = new Dictionary<int, Bucket>();

    /// <summary>
    /// Fills the category lists and maps again from the building palette, in its default order.
    /// </summary>
    public void ReloadCategoryForDefaultSortingIndex()
    {
        CategoriesForBLMode.Clear();
        CategoriesForXPMode.Clear();
        indexToCategoryDicForShapeMode.Clear();
        indexToSubCategoryDicForBLMode.Clear();
        indexToSubCategoryDicForXPMode.Clear();
        colorCodeToCategoryDicForColorMode.Clear();

        var palette = _paletteDataBase.ActiveBuildingPalette;
        if (palette == null)
        {
            return;
        }

        foreach (var category in palette.Categories)
        {
            CategoriesForBLMode.Add(category);
            CategoriesForXPMode.Add(category);
            indexToCategoryDicForShapeMode[category.Index] = category;
            AddSubCategory(indexToSubCategoryDicForBLMode, category);
            AddSubCategory(indexToSubCategoryDicForXPMode, category);
        }

        foreach (var pair in palette.ColorCategories)
        {
            colorCodeToCategoryDicForColorMode[pair.Key] = pair.Value;
        }
    }

    private static void AddSubCategory(Dictionary<int, Dictionary<int, Bucket>> map, Bucket category)
    {
        if (!map.TryGetValue(category.Index, out var subCategories))
        {
            subCategories = new Dictionary<int, Bucket>();
            map.Add(category.Index, subCategories);
        }
        subCategories[category.SubIndex] = category;
    }
}
