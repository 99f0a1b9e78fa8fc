using System;
using System.Linq;

/// <summary>
/// Build-mode settings: tools, selection, palette, currency, snapping and start-up flags.
/// Preferences keeps the whole group in the player prefs; setting a tool or mode raises its event.
/// </summary>
[Serializable]
public class BLStudioConfig
{
    public delegate void VoidDelegate();

    public delegate void ToolModeDelegate(ToolModeT toolMode);

    public event ToolModeDelegate onChangedToolMode;

    public event VoidDelegate onChangedInsSelectionMode;

    public event VoidDelegate onChangedCategoryMode;

    private ToolModeT m_ToolMode = ToolModeT.Select;
    private SelectionModeType m_Ins_SelectionMode = SelectionModeType.Default;
    private BuildingPaletteMode m_BuildingPaletteMode = BuildingPaletteMode.BuildingLego;

    public ToolModeT ToolMode
    {
        get { return m_ToolMode; }
        set
        {
            if (m_ToolMode == value)
                return;
            m_ToolMode = value;
            onChangedToolMode?.Invoke(value);
        }
    }

    public SelectionModeType SelectionMode { get; set; } = SelectionModeType.Default;

    /// <summary>
    /// The grid the selection moves on by keys.
    /// </summary>
    public Studio.Connectivity.GridType GridType { get; set; } = Studio.Connectivity.GridType.Medium;

    public SelectionModeType Ins_SelectionMode
    {
        get { return m_Ins_SelectionMode; }
        set
        {
            if (m_Ins_SelectionMode == value)
                return;
            m_Ins_SelectionMode = value;
            onChangedInsSelectionMode?.Invoke();
        }
    }

    public BuildingPaletteMode BuildingPaletteMode
    {
        get { return m_BuildingPaletteMode; }
        set
        {
            if (m_BuildingPaletteMode == value)
                return;
            m_BuildingPaletteMode = value;
            onChangedCategoryMode?.Invoke();
        }
    }

    public string DefaultPalette { get; set; }

    public CurrencyInfo DefaultCurrency { get; set; } = BLCurrencyInfoManager.Instance.getCurrencyInfos().First();

    /// <summary>
    /// LDraw colour code that palette items of the main colour (16) are priced and shown in.
    /// </summary>
    public int PaletteColorCode { get; set; } = 4;

    public bool IsHideUnavailableColorInBuildingPalette { get; set; }

    public bool DontShowAlertOnHidePartFromMasterPalette { get; set; }

    public bool ShowWelcomeScreenOnStart { get; set; } = true;

    public bool DontShowAcceptNewSoftwareLicense_2_1_8 { get; set; }

    public bool IsTheFirstRun { get; set; } = true;

    /// <summary>
    /// Set at start and cleared on a clean quit, so a value still set at the next start means a crash.
    /// </summary>
    public bool IsCrashed { get; set; }

    public bool IsEnableAutoRecovery { get; set; } = true;

    public bool IsShowByStep { get; set; }

    public bool UseCollisionCheck { get; set; } = true;

    public bool UseSnapIn { get; set; } = true;

    public bool UseAxleSnapIn { get; set; } = true;

    public bool UseAxlePinSnapIn { get; set; } = true;

    public KeySetT KeysetForArrow { get; set; } = KeySetT.Move;

    public KeySetT KeysetForAWSD { get; set; } = KeySetT.Rotate;
}
