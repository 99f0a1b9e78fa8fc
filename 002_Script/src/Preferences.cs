using Newtonsoft.Json;
using Script.Preference;
using UnityEngine;

/// <summary>
/// The program's settings in groups. Each group is kept in the player prefs under "Preferences." and its
/// name: LoadAll reads them (the constructor does it once), SaveAll writes them, and setting BLStudioConfig
/// writes that group at once. Appearance keeps each of its values on its own as it is set.
/// </summary>
public class Preferences
{
    public delegate void VoidDelegate();

    private const string k_KeyPrefix = "Preferences.";

    private static readonly JsonSerializerSettings s_JsonSettings = new JsonSerializerSettings
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    };

    private BLStudioConfig m_BLStudioConfig = new BLStudioConfig();

    private RecentWidgetConfig m_RecentWidgetConfig = new RecentWidgetConfig();

    private ContestConfig m_ContestConfig;

    private int m_ScreenWidth;
    private int m_ScreenHeight;

    public event VoidDelegate onScreenSizeChanged;

    public Preferences()
    {
        Instance = this;
        LoadAll();
        m_ScreenWidth = Screen.width;
        m_ScreenHeight = Screen.height;
    }

    public static Preferences Instance { get; private set; }

    public BLStudioConfig BLStudioConfig
    {
        get { return m_BLStudioConfig; }
        set
        {
            m_BLStudioConfig = value;
            Write(nameof(BLStudioConfig), value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The recent-parts window's place and size; setting it writes it at once.
    /// </summary>
    public RecentWidgetConfig RecentWidgetConfig
    {
        get { return m_RecentWidgetConfig; }
        set
        {
            m_RecentWidgetConfig = value;
            Write(nameof(RecentWidgetConfig), value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The design programme's and contests' flags, kept by ContestConfig itself; read when first
    /// asked for, since it looks into the contest palettes' folder.
    /// </summary>
    public ContestConfig ContestConfig => m_ContestConfig ??= new ContestConfig();

    public IAppearancePreferences Appearance { get; } = new AppearancePreferences();

    public LayoutInfo LayoutInfo { get; } = new LayoutInfo();

    public NPSSurveyConfig NPSConfig { get; } = new NPSSurveyConfig();

    public RecentlyOpenedModels RecentlyOpenedModels { get; } = new RecentlyOpenedModels();

    public HomeScreenPref HomeScreenConfig { get; } = new HomeScreenPref();

    public InstructionMakerPref InstructionMakerPref { get; } = new InstructionMakerPref();

    public ColorPalettePref ColorPalette { get; } = new ColorPalettePref();

    public PovrayPref PovrayPref { get; } = new PovrayPref();

    /// <summary>
    /// The custom order of the building palette's groups.
    /// </summary>
    public BucketLibrary_CustomOrderPref BucketLibrary_CustomOrderConfig { get; private set; } = new BucketLibrary_CustomOrderPref();

    public KeyboardShortcutPref KeyboardShortcutPref { get; } = new KeyboardShortcutPref();

    /// <summary>
    /// The user's A/B test group, drawn once per test.
    /// </summary>
    public ABTestConfig ABTestConfig { get; } = new ABTestConfig();

    /// <summary>
    /// The shortcuts of the instruction maker, kept apart from the build-mode ones.
    /// </summary>
    public KeyboardShortcutPref Ins_KeyboardShortcutPref { get; } = new KeyboardShortcutPref();

    /// <summary>
    /// Reads every group back into the objects already handed out, so listeners stay attached.
    /// </summary>
    public void LoadAll()
    {
        Read(nameof(BLStudioConfig), m_BLStudioConfig);
        Read(nameof(LayoutInfo), LayoutInfo);
        Read(nameof(RecentWidgetConfig), m_RecentWidgetConfig);
        Read(nameof(NPSConfig), NPSConfig);
        Read(nameof(RecentlyOpenedModels), RecentlyOpenedModels);
        Read(nameof(InstructionMakerPref), InstructionMakerPref);
        Read(nameof(KeyboardShortcutPref), KeyboardShortcutPref);
        Read(nameof(Ins_KeyboardShortcutPref), Ins_KeyboardShortcutPref);
        Read(nameof(ABTestConfig), ABTestConfig);
        Read(nameof(PovrayPref), PovrayPref);
        ColorPalette.MyFavoriteColors.Clear();
        ColorPalette.MyFavoriteColors.AddRange(new ColorPalettePref(PlayerPrefs.GetString(k_KeyPrefix + nameof(ColorPalette), null)).MyFavoriteColors);
        BucketLibrary_CustomOrderConfig = new BucketLibrary_CustomOrderPref(PlayerPrefs.GetString(k_KeyPrefix + nameof(BucketLibrary_CustomOrderConfig), null));
        var homeScreen = new HomeScreenPref(PlayerPrefs.GetString(k_KeyPrefix + nameof(HomeScreenConfig), null));
        HomeScreenConfig.Filter_CategoryType = homeScreen.Filter_CategoryType;
        HomeScreenConfig.Filter_SortType = homeScreen.Filter_SortType;
        HomeScreenConfig.Filter_SortOrder = homeScreen.Filter_SortOrder;
        HomeScreenConfig.Filter_Published = homeScreen.Filter_Published;
        HomeScreenConfig.Filter_Visibility = homeScreen.Filter_Visibility;
        HomeScreenConfig.IsExpandingGallery = homeScreen.IsExpandingGallery;
        HomeScreenConfig.Filter_MyStudio_PublishStatus = homeScreen.Filter_MyStudio_PublishStatus;
    }

    public void SaveAll()
    {
        Write(nameof(BLStudioConfig), m_BLStudioConfig);
        Write(nameof(LayoutInfo), LayoutInfo);
        Write(nameof(RecentWidgetConfig), m_RecentWidgetConfig);
        Write(nameof(NPSConfig), NPSConfig);
        Write(nameof(RecentlyOpenedModels), RecentlyOpenedModels);
        Write(nameof(InstructionMakerPref), InstructionMakerPref);
        Write(nameof(KeyboardShortcutPref), KeyboardShortcutPref);
        Write(nameof(Ins_KeyboardShortcutPref), Ins_KeyboardShortcutPref);
        Write(nameof(ABTestConfig), ABTestConfig);
        Write(nameof(PovrayPref), PovrayPref);
        PlayerPrefs.SetString(k_KeyPrefix + nameof(ColorPalette), ColorPalette.ToString());
        PlayerPrefs.SetString(k_KeyPrefix + nameof(HomeScreenConfig), HomeScreenConfig.ToString());
        PlayerPrefs.SetString(k_KeyPrefix + nameof(BucketLibrary_CustomOrderConfig), BucketLibrary_CustomOrderConfig.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Raises onScreenSizeChanged when the window has another size than at the last check
    /// (entering or leaving full screen changes it).
    /// </summary>
    public void checkFullScreen()
    {
        if (Screen.width == m_ScreenWidth && Screen.height == m_ScreenHeight)
            return;
        m_ScreenWidth = Screen.width;
        m_ScreenHeight = Screen.height;
        onScreenSizeChanged?.Invoke();
    }

    /// <summary>
    /// 60 or 30 frames a second as Appearance.UseMaxFrameRate60 says while the window has focus, 10 without.
    /// </summary>
    public void ConfigureTargetFrameRate(bool isFocused)
    {
        Application.targetFrameRate = !isFocused ? 10 : Appearance.UseMaxFrameRate60.Value ? 60 : 30;
    }

    private static void Read(string name, object target)
    {
        var stored = PlayerPrefs.GetString(k_KeyPrefix + name, null);
        if (!string.IsNullOrEmpty(stored))
        {
            JsonConvert.PopulateObject(stored, target, s_JsonSettings);
        }
    }

    private static void Write(string name, object value)
    {
        PlayerPrefs.SetString(k_KeyPrefix + name, JsonConvert.SerializeObject(value));
    }
}
