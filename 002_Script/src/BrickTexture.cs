/*
 * Drives one tile of the building palette. It shows a BucketItem's label, remaining quantity,
 * flexible marker, price-based label colour and group expand/collapse state, and it handles the
 * tile's tooltip and popup menu. Assigning BucketItem redraws at once when the component is
 * active; otherwise it sets IsNeedReDraw so that Start draws the item once it has looked up the
 * child sprites. The popup menu routes to deletion, to adding the item to another palette, to
 * creating a new palette, or to editing the thumbnail angle. What deletion does depends on which
 * palette is active, and it may remove files from disk as well as the palette entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Application.Services;
using Newtonsoft.Json;
using Script.Services;
using Script.Supports;
using Studio.Application;
using Studio.BFF;
using Studio.DataModel;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.DataModel.Preferences;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;
using Zenject;

public class BrickTexture : MonoBehaviour , IBrickTexture
{
    #region Fileds

    /// <summary>
    /// IsBlinking has no getter, so this sprite's active flag is the only record of the blink
    /// state.
    /// </summary>
    public UISprite blinkSprite;
    /// <summary>
    /// Each pair is a subfolder under the custom parts directory and the extension a custom part's
    /// file has there. DeleteCustomPartData walks all three pairs.
    /// </summary>
    private static readonly List<KeyValuePair<string, string>> s_CustomPartsSubFolderPathAndFileExtensionList =
        new()
        {
            new KeyValuePair<string, string>("parts/", ".dat"),
            new KeyValuePair<string, string>("collider/", ".col"),
            new KeyValuePair<string, string>("connectivity/", ".conn"),
        };
    private BucketItem bucketItem;
    private UISprite m_backgroundSprite;
    private UISprite m_CollapsingBGSprite;
    private UISprite m_CollapsingSprite;

    private UISprite m_labelBackgroundSprite;
    public UILabel m_labelDesc;
    public UILabel m_Label_Qty;
    public UISprite m_flexibleIndicatorSprite;
    /// <summary>
    /// This is static, so setting it affects every tile. ReDraw and OnTooltip read it to show model
    /// names and, in the macOS editor, the Studio item number.
    /// </summary>
    public static bool ShowPartId = false;

    #endregion

    #region API

    public BrickPalette CurrentPalette { get; set; }

    /// <summary>
    /// Set by the BucketItem setter and by OnSubmit. Start checks it to draw an item that was
    /// assigned before the tile was active.
    /// </summary>
    public bool IsNeedReDraw { get; set; }

    /// <summary>
    /// Raised after thumbnail angles are saved from the popup menu. Nothing in this class clears
    /// it.
    /// </summary>
    public bool IsNeedResetPreviewAngle { get; set; }

    public bool IsBlinking
    {
        set { blinkSprite.gameObject.SetActive(value); }
    }

    public BucketItem BucketItem
    {
        get => bucketItem;
        // The collapsing sprite is refreshed after the field is assigned, so it shows the new
        // item's group state.
        set
        {

            // A different item, including null, gets a full redraw. Reassigning the same item only
            // refreshes the quantity label.
            if (bucketItem != value)
            {
                bucketItem = value;
                // An inactive tile is not drawn now; the flag set below makes Start draw it later.
                // The flag is set whether or not the redraw ran.
                if (isActiveAndEnabled) ReDraw();
                IsNeedReDraw = true;
            }
            else
            {
                UpdateQtyInfo();
            }

            UpdateCollapsingSprite();
        }
    }

    /// <summary>
    /// Re-applies NGUI anchors to the tile's parts. The border and background children must exist,
    /// while the label and collapsing sprites may be absent.
    /// </summary>
    public void UpdateSize()
    {
        transform.Find("border").GetComponent<UIWidget>().UpdateAnchors();
        transform.Find("background").GetComponent<UIWidget>().UpdateAnchors();

        if (m_labelDesc != null) m_labelDesc.UpdateAnchors();

        if (m_CollapsingSprite != null) m_CollapsingSprite.UpdateAnchors();

        if (m_CollapsingBGSprite!= null) m_CollapsingBGSprite.UpdateAnchors();
    }

    #endregion

    #region Instance Methods

    /// <summary>
    /// Fills the label text, flexible marker, quantity and label colour from bucketItem. When the
    /// item is null it clears the label text and hides the marker, leaving the quantity label and
    /// colour as they were.
    /// </summary>
    private void ReDraw()
    {
        if (bucketItem != null)
        {
            // With ShowPartId set, the label shows the model file name in the macOS editor and the
            // model name elsewhere, instead of the description.
            if (ShowPartId)
            {
                if (Application.platform == UnityEngine.RuntimePlatform.OSXEditor)
                {
                    m_labelDesc.text = bucketItem.ModelFileName;
                }
                else
                {
                    m_labelDesc.text = bucketItem.ModelName;
                }
            }
            else
            {
                m_labelDesc.text = bucketItem.Description;
            }

            // Mapping info is looked up by model file name and may be null. It drives the flexible
            // marker, the item number suffix and the price lookup.
            var info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);

            if (info != null && info.IsFlexible)
            {
                m_flexibleIndicatorSprite.gameObject.SetActive(true);
            }
            else
            {
                m_flexibleIndicatorSprite.gameObject.SetActive(false);
            }

            if (ShowPartId && info != null && Application.platform == UnityEngine.RuntimePlatform.OSXEditor)
            {
                m_labelDesc.text = m_labelDesc.text + ": " + info.StudioItemNo;
            }

            UpdateQtyInfo();

            // Group representatives and unmapped parts keep the grey. Otherwise, an item with
            // colour code 16 is priced in PaletteColorCode only when
            // IsHideUnavailableColorInBuildingPalette is on. For example, code 16 with that
            // preference off goes to grey, while code 4 is looked up as 4.
            if (!bucketItem.IsGroupRepresentative && info !=null)
            {
                if (Preferences.Instance.BLStudioConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16)
                {
                    var bLColorId = IColorLibrary.Instance.GetBLColorIdFromLDrawId(
                        bucketItem.ColorCode == 16
                            ? Preferences.Instance.BLStudioConfig.PaletteColorCode
                            : bucketItem.ColorCode);

                    var priceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(info.BLItemNo, bLColorId);
                    if (priceInfo != null)
                    {
                        // The price from GetPriceWithConfig picks the label colour through
                        // ColorUtils. A missing price entry falls back to the grey.
                        m_labelDesc.color = ColorUtils.GetColorForPrice((float)priceInfo.GetPriceWithConfig(Preferences.Instance.BLStudioConfig));
                    }
                    else
                    {
                        m_labelDesc.color = new Color(0.82353f, 0.82353f, 0.82353f);
                    }
                }
                else
                {
                    m_labelDesc.color = new Color(0.82353f, 0.82353f, 0.82353f);
                }
            }
            else
            {
                m_labelDesc.color = new Color(0.82353f, 0.82353f, 0.82353f);
            }
        }
        else
        {
            m_labelDesc.text = "";
            m_flexibleIndicatorSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the expand/collapse icon and the tile and label background colours from BucketItem's
    /// group state. With no item, the icon is hidden and the default colours are applied, as they
    /// are for non-representatives. When the item is set but the icon sprite is absent, nothing
    /// changes.
    /// </summary>
    private void UpdateCollapsingSprite()
    {
        if (BucketItem == null)
        {
            // CollapsingBackground is used without its own null check, so it is expected to exist
            // whenever CollapsingSprite does.
            if(m_CollapsingSprite != null)
            {
                m_CollapsingSprite.gameObject.SetActive(false);
                m_CollapsingBGSprite.gameObject.SetActive(false);
            }

            if (m_backgroundSprite != null)
            {
                m_backgroundSprite.color = defaultBackgroundColor;
            }

            if (m_labelBackgroundSprite != null)
            {
                m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
            }
        }
        else if (m_CollapsingSprite != null)
        {
            // A representative shows the plus icon when collapsed, and the minus icon plus the
            // icon background when expanded. Both states use the group colours.
            if (BucketItem.IsGroupRepresentative)
            {
                if (BucketItem.IsExpanding)
                {
                    m_CollapsingSprite.spriteName = "collapse-minus-14px";
                    m_CollapsingBGSprite.gameObject.SetActive(true);
                }
                else
                {
                    m_CollapsingSprite.spriteName = "expand-plus-14px";
                    m_CollapsingBGSprite.gameObject.SetActive(false);
                }
                m_CollapsingSprite.gameObject.SetActive(true);

                if (m_backgroundSprite != null)
                {
                    m_backgroundSprite.color = groupBackgroundColor;
                }

                if (m_labelBackgroundSprite != null)
                {
                    m_labelBackgroundSprite.color = groupLabelBackgroundColor;
                }
            }
            else
            {
                m_CollapsingSprite.gameObject.SetActive(false);
                m_CollapsingBGSprite.gameObject.SetActive(false);

                if (m_backgroundSprite != null)
                {
                    m_backgroundSprite.color = defaultBackgroundColor;
                }
                if (m_labelBackgroundSprite != null)
                {
                    m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
                }
            }
        }
    }

    /// <summary>
    /// Confirmation handler for removing the item from a plain palette; a false result does nothing
    /// and strValue is unused. It removes the item from the list and its categories, then calls
    /// UpdateCache and then NotifyChanged.
    /// </summary>
    private void OnSubmit(bool result, string strValue)
    {
        if(result)
        {
            CurrentPalette.RemoveItem(bucketItem);
            CurrentPalette.RemoveItemFromCategories(bucketItem);
            CurrentPalette.UpdateCache();
            CurrentPalette.NotifyChanged();
            IsNeedReDraw = true;
        }
    }

    /// <summary>
    /// Shows model name and description, adding the colour name and converted price for a mapped
    /// non-group item whose price is zero or more. The price is multiplied by the default
    /// currency's exRate and formatted with at most three decimals. For example, 2 at rate 1.23456
    /// gives 2.46912, shown as "2.469". A false isShow does nothing here.
    /// </summary>
    private void OnTooltip(bool isShow)
    {
        if (isShow && bucketItem != null)
        {
            var partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);

            var modelName = bucketItem.ModelName;
            var itemName = bucketItem.Description;

            if (!bucketItem.IsGroupRepresentative && partInfo != null)
            {
                if (Preferences.Instance.BLStudioConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16)
                {
                    var lDrawColor = bucketItem.ColorCode == 16 ? Preferences.Instance.BLStudioConfig.PaletteColorCode : bucketItem.ColorCode;
                    var bLColorId = IColorLibrary.Instance.GetBLColorIdFromLDrawId(lDrawColor);

                    var priceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(partInfo.BLItemNo, bLColorId);
                    // A missing price entry becomes -1 through the null operators, so the check
                    // below rejects it as it does any negative price.
                    var price = priceInfo?.GetPriceWithConfig(Preferences.Instance.BLStudioConfig) ?? -1;
                    if (priceInfo != null && price>=0)
                    {
                        var currency = Preferences.Instance.BLStudioConfig.DefaultCurrency;
                        var colorName = IColorLibrary.Instance
                            .GetStudioColorForLDrawCode(lDrawColor).ColorName;

                        var priceStr = String.Format("{0:0.###}",price * currency.exRate);
                        var code = currency.code;

                        TooltipService.Instance.ShowTooltip($"{modelName}: {itemName}, {colorName}, Price: {priceStr} {code}", KeyboardShortcutItemT.None, ExternalLinkKeyEnum.None);
                    }
                    else
                    {
                        TooltipService.Instance.ShowTooltip(modelName + ": " + itemName, KeyboardShortcutItemT.None, ExternalLinkKeyEnum.None);
                    }
                }
                else
                {
                    TooltipService.Instance.ShowTooltip(modelName + ": " + itemName, KeyboardShortcutItemT.None, ExternalLinkKeyEnum.None);
                }
            }
            else
            {
                TooltipService.Instance.ShowTooltip(modelName + ": " + itemName, KeyboardShortcutItemT.None, ExternalLinkKeyEnum.None);
            }
            

            // In the macOS editor with ShowPartId set, a second ShowTooltip call follows that
            // carries the Studio item number.
            if (ShowPartId && partInfo != null && Application.platform == RuntimePlatform.OSXEditor)
            {
                TooltipService.Instance.ShowTooltip(
                    bucketItem.ModelName + ": " + bucketItem.Description + ": " + partInfo.StudioItemNo, KeyboardShortcutItemT.None, ExternalLinkKeyEnum.None);
            }
        }
    }

    /// <summary>
    /// File.Delete does not throw for a missing file, so a part without, say, a collider file still
    /// has its other files removed. Any other error is logged for that file and the loop goes on.
    /// </summary>
    private static void DeleteCustomPartData(string filename)
    {
        // Replace removes every ".dat" in the name. For example, "wing.dat" becomes "wing", giving
        // parts/wing.dat, collider/wing.col and connectivity/wing.conn under CustomPartsDir.
        var dataName = filename.Replace(".dat", "");

        foreach (var pair in s_CustomPartsSubFolderPathAndFileExtensionList)
        {
            var subFolderPath = pair.Key;
            var fileExtension = pair.Value;

            try
            {
                File.Delete(Path.Combine(StudioPathInfoManager.Instance.CustomPartsDir, subFolderPath, dataName + fileExtension));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Delete action with three cases: custom parts lose their files and palette entry, submodel
    /// palettes lose their model files and entry, and other palettes hide, restore or remove the
    /// item. In each case, holding Command or Shift skips the confirmation dialog.
    /// </summary>
    private void OnClickDelete()
    {
        if (PaletteDataBase.Instance.ActiveBuildingPalette == PaletteDataBase.Instance.CustomParts)
        {
            if(KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsShift)
            {
                DeleteCustomPartData(BucketItem.ModelFileName);
                PaletteDataBase.Instance.CustomParts.RemoveItem(BucketItem);
            }
            else
            {
                var dlg = DeleteCancelMessageDialog.Instantiate();
                dlg.Text = "Are you really sure to remove this part?\r\nThis will permanently remove the part from your disk.";
                // Dialogs are widened by 40 units, reparented under PanelForOverlay when that
                // object exists, and reset to unit scale at the parent's origin.
                dlg.GetComponent<UIWidget>().width += 40;
                dlg.onSubmit += (bool isYes, string strValue) =>
                {
                    if (isYes)
                    {
                        DeleteCustomPartData(BucketItem.ModelFileName);
                        PaletteDataBase.Instance.CustomParts.RemoveItem(BucketItem);
                    }
                };
                var panelForOverlay = GameObject.Find("PanelForOverlay");
                if (panelForOverlay != null) dlg.transform.SetParent(panelForOverlay.transform);
                dlg.transform.localScale = Vector3.one;
                dlg.transform.localPosition = Vector3.zero;
            }
        }
        else if (PaletteDataBase.Instance.ActiveBuildingPalette.IsASubmodelPalette)
        {
            if(KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsShift)
            {
                try
                {
                    // The cached model is tried first, and a reload is used when it is absent.
                    // Sub-part files are deleted only for models with one of the listed flags, and
                    // the item's own file is deleted last.
                    var model = ModelLibrary.Instance.GetModelForFileName(BucketItem.ModelFileName, false);

                    if (model == null)
                    {
                        model = ModelLibrary.Instance.getModelForFileNameReload(BucketItem.ModelFileName, false);
                    }

                    foreach (var part in model.RecursiveSubLDrawPartsSet)
                    {
                        if (part.Model.IsUserLevelSubModel || part.Model.IsFlexedFlexibleBrick || part.Model.IsModifiedAssemblyBrick || part.Model.IsModelForGeneratedMesh || part.Model.IsModelForGeneratedString)
                        {
                            // remove data from hard disk
                            File.Delete(StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + part.PartName);
                        }
                    }

                    File.Delete(StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + BucketItem.ModelFileName);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // The palette entry is removed even if loading or deleting failed, because the
                // exception is caught above.
                PaletteDataBase.Instance.ActiveBuildingPalette.RemoveItem(BucketItem);
            }
            else
            {
                var dlg = DeleteCancelMessageDialog.Instantiate();
                dlg.Text = "Are you really sure to remove this part?\r\nThis will permanently remove the part from your disk.";
                dlg.GetComponent<UIWidget>().width += 40;
                dlg.onSubmit += (bool isYes, string strValue) =>
                {
                    if (isYes)
                    {
                        try
                        {
                            var model = ModelLibrary.Instance.GetModelForFileName(BucketItem.ModelFileName, false);

                            if (model == null)
                            {
                                model = ModelLibrary.Instance.getModelForFileNameReload(BucketItem.ModelFileName, false);
                            }

                            foreach (var part in model.RecursiveSubLDrawPartsSet)
                            {
                                if (part.Model.IsUserLevelSubModel || part.Model.IsFlexedFlexibleBrick || part.Model.IsModifiedAssemblyBrick || part.Model.IsModelForGeneratedMesh || part.Model.IsModelForGeneratedString)
                                {
                                    // remove data from hard disk
                                    File.Delete(StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + part.PartName);
                                }
                            }

                            File.Delete(StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + BucketItem.ModelFileName);

                        }
                        catch
                        {
                            // ignored
                        }

                        // As in the shortcut path, the palette entry is removed even when file
                        // deletion failed; here the failure is not logged.
                        PaletteDataBase.Instance.ActiveBuildingPalette.RemoveItem(BucketItem);
                    }
                };
                var panelForOverlay = GameObject.Find("PanelForOverlay");
                if (panelForOverlay != null) dlg.transform.SetParent(panelForOverlay.transform);
                dlg.transform.localScale = Vector3.one;
                dlg.transform.localPosition = Vector3.zero;
            }
        }
        else
        {
            // The master palette hides the part and the hidden palette takes it off its list.
            // Either way, the code goes on to the category check and may still offer to remove the
            // item from the active palette.
            if (PaletteDataBase.Instance.ActiveBuildingPalette.IsTheMasterPalette)
            {
                PaletteDataBase.Instance.HidePartFromMasterPalette(bucketItem);

                if (!Preferences.Instance.BLStudioConfig.DontShowAlertOnHidePartFromMasterPalette)
                {
                    // The checkbox value is stored in the preference that the check above reads,
                    // so a ticked box stops this alert on later hides.
                    var dlg = AlertWindowWithCheckBox.Instantiate(
                        "The selected part has been hidden successfully. \nYou can browse all hidden parts in \"Hidden Parts\" palette and restore",
                        "Alert", "Don't show this again", false);
                    dlg.onSubmit += (isYes, isChecked) =>
                    {
                        Preferences.Instance.BLStudioConfig.DontShowAlertOnHidePartFromMasterPalette = isChecked;
                    };
                }
            }
            else if (PaletteDataBase.Instance.ActiveBuildingPalette == PaletteDataBase.Instance.HiddenParts)
            {
                PaletteDataBase.Instance.RemovePartFromHiddenPalette(bucketItem);
            }

            // Category palettes end here, with no removal dialog.
            if (PaletteDataBase.Instance.ActiveBuildingPalette.IsCategory)
            {
                return;
            }

            // Shortcut keys call OnSubmit directly, as if the dialog had been confirmed.
            if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand)
            {
                OnSubmit(true, null);
                return;
            }

            var dlg2 = DeleteCancelMessageDialog.Instantiate();
            dlg2.Text = "Are you sure you want to remove this part from the palette?";
            dlg2.GetComponent<UIWidget>().width += 40;
            dlg2.onSubmit += OnSubmit;
            var panelForOverlay2 = GameObject.Find("PanelForOverlay");
            if (panelForOverlay2 != null) dlg2.transform.SetParent(panelForOverlay2.transform);
            dlg2.transform.localScale = Vector3.one;
            dlg2.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Adds a new item built from this one to the palette named by bucketName; an unknown name does
    /// nothing. Palettes without coloured bricks store colour 16. Coloured ones replace 16 with
    /// BuildingPaletteColor's LDraw code and keep any other code, so 4 stays 4.
    /// </summary>
    private void OnClickAddToBucket(string bucketName)
    {
        Debug.Log(bucketName + ": " + bucketItem.ModelFileName);

        var bucket = PaletteDataBase.Instance.GetPalette(bucketName);
        if (bucket == null) return;

        var newItem = new BucketItem(bucketItem);

        if (!bucket.IsHavingColoredBricks)
        {
            newItem.ColorCode = 16;
        }
        else
        {
            if (newItem.ColorCode == 16)
            {
                newItem.ColorCode = BLStudio.Instance.BuildingPaletteColor.Value.LDrawColorCode;
            }
        }

        bucket.AddItem(newItem);
    }

    /// <summary>
    /// Single-level menu handler. An entry whose mValue is "Delete" deletes; any other entry adds
    /// the item to the palette named by its text.
    /// </summary>
    private void OnSelectionPopUpMenuItem(SBMenuItem menuItem)
    {
        if (menuItem.mValue != null && menuItem.mValue.Equals("Delete"))
        {
            OnClickDelete();
        }
        else
        {
            OnClickAddToBucket(menuItem.OriginalText);
        }
    }

    /// <summary>
    /// Only itemHistory[0] is inspected, so the list must not be empty. A one-entry history is a
    /// top-level command, Delete or Thumbnail angle. In longer histories, an empty mValue names an
    /// existing palette, and "New Palette..." creates one first.
    /// </summary>
    private void OnSelectionPopUpMenuItemWithHierarchy(List<SBMenuItem> itemHistory)
    {
        var cur = itemHistory[0];

        if (itemHistory.Count == 1)
        {
            if (cur.mValue != null && cur.mValue.Equals("Delete"))
            {
                OnClickDelete();
            }
            else if (cur.OriginalText.Equals("Thumbnail angle"))
            {
                var partInfoList = new List<PartInfo>();
                var partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
                // Without mapping info, the custom preview angle record is used and given the
                // item's description for the window.
                if (partInfo == null)
                {
                    partInfo = PartIdInfoManager.Instance.GetCustomPreviewAngleFromLDrawItemNo(bucketItem.ModelFileName);
                    partInfo.Description = bucketItem.Description;
                }
                partInfoList.Add(partInfo);

                PartsThumbnailAngleSettingWindow
                    .Instantiate(partInfoList, ModelLibrary.Instance).onClickSave += delegate
                {
                    // Saving stores the angles and raises IsNeedResetPreviewAngle.
                    PartIdInfoManager.Instance.SetCustomPreviewAngle(partInfoList);
                    IsNeedResetPreviewAngle = true;
                };
            }
        }
        else
        {
            if (string.IsNullOrEmpty(cur.mValue))
            {
                OnClickAddToBucket(cur.OriginalText);
            }
            else if(cur.OriginalText.Equals("New Palette..."))
            {
                // Proposes the first free "Custom Palette N". If 1 is taken, 2 is tried, then 3,
                // and so on.
                string proposedName = "Custom Palette 1";
                int index = 2;

                while (!PaletteDataBase.Instance.IsNewPaletteName(proposedName))
                {
                    proposedName = "Custom Palette " + (index++);
                }

                var window = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", proposedName);
                // The same name check is applied to what the user types in the window.
                window.textChecker = PaletteDataBase.Instance.IsNewPaletteName;

                window.onSubmit += delegate(string newName, CreateNewPaletteWindow.PaletteTypeT type)
                {
                    var newPalette = PaletteDataBase.Instance.createNewPalette(newName);
                    // A submodel palette is marked as having no coloured bricks before the item is
                    // added, so OnClickAddToBucket stores colour 16 for it.
                    if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
                    {
                        newPalette.IsASubmodelPalette = true;
                        newPalette.IsHavingColoredBricks = false;
                        PaletteDataBase.Instance.NotifyPaletteDataBaseChanged();
                    }

                    OnClickAddToBucket(newName);
                };
            }
        }
    }

    /// <summary>
    /// Hands this tile's palette and item to the static PopUpForBrickTexture fields, so the popup
    /// acts on the tile that was clicked.
    /// </summary>
    private void OnClick()
    {
        PopUpForBrickTexture.CurrentPalette = CurrentPalette;
        PopUpForBrickTexture.CurrentItem = bucketItem;
    }

    /// <summary>
    /// Looks up the optional child sprites before UpdateCollapsingSprite and any deferred ReDraw,
    /// because both use these fields. Only the history-based menu event is subscribed here.
    /// </summary>
    private void Start()
    {
        GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnSelectionPopUpMenuItemWithHierarchy;

        var trans  = transform.Find("CollapsingSprite");

        if(trans!=null)
        {
            m_CollapsingSprite = trans.GetComponent<UISprite>();
            // Clicking the icon flips IsExpanding and refreshes the icon; with a null item it only
            // refreshes.
            m_CollapsingSprite.GetComponent<UIEventListener>().onClick +=
                (obj) => {
                    if (BucketItem != null)
                    {
                        BucketItem.IsExpanding = !BucketItem.IsExpanding;
                    }
                    UpdateCollapsingSprite();
                };
        }


        trans = transform.Find("CollapsingBackground");

        if (trans != null)
        {
            m_CollapsingBGSprite = trans.GetComponent<UISprite>();
        }

        trans = transform.Find("background");

        if (trans != null)
        {
            m_backgroundSprite = trans.GetComponent<UISprite>();
        }

        // Desc must exist, since Find on it isn't null-checked; only its Sprite child is optional.
        trans = transform.Find("Desc").Find("Sprite");

        if (trans != null)
        {
            m_labelBackgroundSprite = trans.GetComponent<UISprite>();
        }

        UpdateCollapsingSprite();

        if (IsNeedReDraw)
        {
            ReDraw();
        }
    }

    /// <summary>
    /// Shows qty minus usedQty followed by "x", and hides the label when the difference is zero.
    /// For example, qty 5 and usedQty 2 show "3x", while usedQty above qty shows a negative count
    /// such as "-1x". A null item leaves the label unchanged.
    /// </summary>
    public void UpdateQtyInfo()
    {
        if(bucketItem == null)
        {
            return;
        }

        if (bucketItem.qty - bucketItem.usedQty != 0)
        {
            m_Label_Qty.text = (bucketItem.qty - bucketItem.usedQty).ToString() + "x";
            m_Label_Qty.gameObject.SetActive(true);
        }
        else
        {
            m_Label_Qty.gameObject.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// The default tile and label backgrounds share RGB values, and the label version is half
    /// transparent. Group representatives use the second pair in the same way.
    /// </summary>
    private static readonly Color defaultBackgroundColor = new(33 / 255f, 35 / 255f, 40 / 255f);//212328
    private static readonly Color defaultLabelBackgroundColor = new(33 / 255f, 35 / 255f, 40 / 255f, 0.5f);
    private static readonly Color groupBackgroundColor = new(46 / 255f, 49 / 255f, 56 / 255f);//2E3138
    private static readonly Color groupLabelBackgroundColor = new(46 / 255f, 49 / 255f, 56 / 255f, 0.5f);
}
