/*
 * Computes, for each selected part, the colour with the lowest positive price in its item meta
 * info, then applies those colours through _blStudioWrapper. Selected parts whose model is a
 * user-level submodel are expanded recursively into their sub-parts, so the result maps leaf parts
 * to LDraw colour codes. Before the change is applied, a confirm dialog can hold it back if any
 * part's parent model has more than one assigned part in the world and the warning is not
 * suppressed. Initialize loads the suppression flag, so it must run before the first call for a
 * stored choice to take effect.
 */
using System;
using System.Collections.Generic;
using Studio.Application.Services;
using Newtonsoft.Json;
using Script.UI_Script.PopUpDialog;
using Studio.DataModel.BackendData;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    /// <summary>
    /// Recolours parts to the lowest-priced colour listed for their PriviNex item. The "don't show
    /// again" choice for the linked-submodel warning is kept in memory and written to PlayerPrefs
    /// only on Dispose.
    /// </summary>
    public class CheapestColorBrickService : ICheapestColorBrickService, IInitializable, IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared in Dispose, so it is null after disposal and points
        /// at the most recently constructed service.
        /// </summary>
        public static CheapestColorBrickService Instance { get; private set; }

        public CheapestColorBrickService(
            IBrickMetaInfoService brickMetaInfoManager,
            IColorLibrary colorLibrary,
            BLStudioWrapper blStudioWrapper,
            Preferences preferences,
            YesNoDialogWithDontShowAgainCheckBox_Factory yesNoDialogWithDontShowAgainCheckBox_Factory)
        {
            _brickMetaInfoManager = brickMetaInfoManager;
            _colorLibrary = colorLibrary;
            _blStudioWrapper = blStudioWrapper;
            _preferences = preferences;
            _yesNoDialogWithDontShowAgainCheckBox_Factory = yesNoDialogWithDontShowAgainCheckBox_Factory;

            // Instance is usable as soon as the container constructs the service, which is before
            // Initialize has loaded the stored suppression flag.
            Instance = this;
        }

        #region PUBLIC METHODS

        public void Initialize()
        {
            LoadFromPlayerPrefs();
        }
        
        public void Dispose()
        {
            Instance = null;
            
            // SaveToPlayerPrefs is called only here, so a checkbox change made during a session is
            // kept only if Dispose runs.
            SaveToPlayerPrefs();
        }

        public void ChangeBricksToCheapestColor(List<LDrawPart> parts)
        {
            Dictionary<LDrawPart, int> cheapestColorDictionary = GetCheapestColorForBricks(parts);
            ChangeBricksToCheapestColor(cheapestColorDictionary);
        }

        public void ChangeBricksToCheapestColor(Dictionary<LDrawPart, int> partToColorDic)
        {
            // The scan below runs only while the warning is not suppressed; once it is suppressed,
            // colours are applied immediately.
            var hasMultiAssignedPartWithSelect = false;

            if (!_dontShowAgainLinkedSubModelWarning)
            {
                foreach (var part in partToColorDic.Keys)
                {
                    // One parent model with linked assignments is enough to need confirmation, so
                    // the loop stops at the first match.
                    if (part.ParentStep.ParentModel.IsHaveMoreThanOneAssignedPartInWorld)
                    {
                        hasMultiAssignedPartWithSelect = true;
                        break;
                    }
                }

                if (hasMultiAssignedPartWithSelect)
                {
                    var confirmDialog =
                        _yesNoDialogWithDontShowAgainCheckBox_Factory.Create(k_SelectionIncludesPartsInSubmodelsDialogData);
                    // The colour change is deferred to the dialog's callback and this method
                    // returns before the user answers; Cancel drops the change entirely.
                    confirmDialog.OnSubmit += (isOkay) =>
                    {
                        if (!isOkay)
                            return;

                        // Keys and Values of the same unmodified Dictionary enumerate in matching
                        // order, so the i-th part is paired with the i-th colour code.
                        _blStudioWrapper.changeBricksColor(new List<LDrawPart>(partToColorDic.Keys),
                            new List<int>(partToColorDic.Values), ignoreEmptyColor: true);
                    };
                    confirmDialog.OnClickDontShowAgain += (isChecked) =>
                    {
                        // The checkbox sets the flag whether the user then applies or cancels.
                        _dontShowAgainLinkedSubModelWarning = isChecked;
                    };
                }
                else
                {
                    _blStudioWrapper.changeBricksColor(new List<LDrawPart>(partToColorDic.Keys),
                        new List<int>(partToColorDic.Values), ignoreEmptyColor: true);
                }
            }
            else
            {
                _blStudioWrapper.changeBricksColor(new List<LDrawPart>(partToColorDic.Keys),
                    new List<int>(partToColorDic.Values), ignoreEmptyColor: true);
            }
        }

        public Dictionary<LDrawPart, int> GetCheapestColorForBricks(List<LDrawPart> parts)
        {
            var cheapestColorDictionary = new Dictionary<LDrawPart, int>();
            // Shared across the recursion so each user-level submodel is expanded only once, even
            // when several selected parts use it or it is reached again through nesting.
            var visitedModelsSet = new HashSet<LDrawModel>();
            GetCheapestColorForBricks(parts, cheapestColorDictionary, visitedModelsSet);
            return cheapestColorDictionary;
        }

        #endregion

        #region PRIVATE METHODS

        private void GetCheapestColorForBricks(List<LDrawPart> parts,
            Dictionary<LDrawPart, int> resultDictionary, HashSet<LDrawModel> visitedModelsSet)
        {
            foreach (var part in parts)
            {
                // Submodel parts get no entry of their own; only the leaf parts inside them do.
                if (part.Model.IsUserLevelSubModel)
                {
                    if (!visitedModelsSet.Contains(part.Model))
                    {
                        visitedModelsSet.Add(part.Model);
                        var subParts = part.Model.SubLDrawPartsList;
                        GetCheapestColorForBricks(subParts, resultDictionary, visitedModelsSet);
                    }
                }
                else
                {
                    GetCheapestColorForBrick(part, resultDictionary);
                }
            }
        }

        /// <summary>
        /// Parts that are not PriviNex items, or whose meta info lists no colours, get no entry,
        /// so the caller leaves them unchanged.
        /// </summary>
        private void GetCheapestColorForBrick(LDrawPart part, Dictionary<LDrawPart, int> resultDic)
        {
            if (!part.Model.IsBLItem)
                return;

            var metaInfo = _brickMetaInfoManager.GetMetaInfo(part.Model.PartInfo.BLItemNo);

            if (metaInfo?.AvailableColors is not { Length: > 0 })
                return;

            // Starts above every real price, with the first listed colour as the fallback when no
            // colour has a positive price.
            var bestPrice = double.MaxValue;
            var bestColorId = metaInfo.AvailableColors[0].ColorId;

            foreach (var color in metaInfo.AvailableColors)
            {
                var priceInfo = color.PriceInfo;
                var price = priceInfo?.GetPriceWithConfig(_preferences.BLStudioConfig) ?? 0;

                // Colours with no price info or a price of zero or less are skipped, and equal
                // prices keep the earlier colour. For example, prices 0, 3.5 and 2.0 skip the
                // first, take 3.5, then take 2.0, so the third colour wins.
                if (bestPrice <= price || price <= 0)
                    continue;

                bestPrice = price;
                bestColorId = color.ColorId;
            }

            // Maps the item colour id to an LDraw colour code; Dictionary.Add throws if the same
            // part was already recorded.
            resultDic.Add(part, _colorLibrary.GetLDrawColorCodeFromBLId(bestColorId));
        }

        #endregion

        #region Save/Load PlayerPrefs

        /// <summary>
        /// PlayerPrefs key under which the JSON form of the suppression flag is stored.
        /// </summary>
        private const string PlayerPrefKeyName = "CheapestColorBrickServiceConfig";

        private void SaveToPlayerPrefs()
        {
            var data = new CheapestColorBrickService_LinkedSubModelWarningData();
            data.DontShowAgain = _dontShowAgainLinkedSubModelWarning;

            string jsonData = JsonConvert.SerializeObject(data);
            PlayerPrefs.SetString(PlayerPrefKeyName, jsonData);
        }

        private void LoadFromPlayerPrefs()
        {
            string jsonData = PlayerPrefs.GetString(PlayerPrefKeyName);

            // With nothing stored, the flag keeps its default of false and the warning is shown.
            if (string.IsNullOrEmpty(jsonData))
            {
                return;
            }

            try
            {
                var data = JsonConvert.DeserializeObject<CheapestColorBrickService_LinkedSubModelWarningData>(jsonData);
                if (data != null)
                {
                    _dontShowAgainLinkedSubModelWarning = data.DontShowAgain;
                }
            }
            catch (Exception e)
            {
                // JSON that fails to parse is logged, and the flag is left unchanged.
                Debug.LogException(e);
            }
        }

        #endregion

        /// <summary>
        /// One static instance is shared by every dialog this service creates.
        /// </summary>
        private static readonly YesNoDialogInitializationData k_SelectionIncludesPartsInSubmodelsDialogData =
            new YesNoDialogInitializationData()
            {
                Title = "Selection includes parts in submodels",
                Text = "The selection includes parts in a submodel that might have linked submodels. Changes will also apply to linked submodels.",
                YesText = "Apply",
                NoText = "Cancel",
                PanelForOverlay = PanelForOverlayT.PanelForOverlay,
                CenterAlign = false,
                SpaceY = 2,
            };

        private readonly IBrickMetaInfoService _brickMetaInfoManager;
        private readonly IColorLibrary _colorLibrary;
        private readonly BLStudioWrapper _blStudioWrapper;
        private readonly Preferences _preferences;
        private readonly YesNoDialogWithDontShowAgainCheckBox_Factory _yesNoDialogWithDontShowAgainCheckBox_Factory;

        /// <summary>
        /// Written by LoadFromPlayerPrefs and by the dialog checkbox, and read by
        /// SaveToPlayerPrefs.
        /// </summary>
        private bool _dontShowAgainLinkedSubModelWarning;
    }

    /// <summary>
    /// Serialised to JSON and stored under PlayerPrefKeyName.
    /// </summary>
    internal class CheapestColorBrickService_LinkedSubModelWarningData
    {
        public bool DontShowAgain { get; set; }
    }
}
