/*
 * Builds and maintains a parts palette from the signed-in user's online inventory. A login signal
 * creates an empty palette and then starts UpdatePaletteAsync. That call fetches the inventory,
 * compares it with an in-memory cache by count and a combined hash, and rebuilds the palette only
 * when something changed. A logout deletes the cached palette file and clears the cache. After the
 * home screen closes, a one-time dialog offers to make this palette the default, and a flag
 * recording that it was shown is stored in PlayerPrefs as JSON. Zenject calls the injected Init
 * method, which supplies the dependencies, before Initialize subscribes to the signals.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.PriviNex.Analytics;
using Studio.Application.Mapping;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Script.UI_Script.PopUpDialog;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    class MyCollectionPaletteServiceConfigData
    {
        public bool ShowInformingDialog { get; set; }
    }
    public class MyCollectionPartsPaletteService : IMyCollectionPartsPaletteService, IInitializable, IDisposable
    {
        private const string PlayerPrefKeyName = "MyCollectionPaletteServiceConfig";
        private IMyInventoryAPI _myInventoryAPI;
        private PaletteDataBase _paletteDataBase;
        private IColorLibrary _colorLibrary;
        private IBffAccessTokenService _bffAccessTokenService;
        private YesNoLearnMoreDialog_Factory _yesNoLearnMoreDialogFactory;
        private YesNoDialogStyle2_Factory _yesNoDialogStyle2Factory;
        private Preferences _preferences;
        private SignalBus _signalBus;
        private OverlayShadowPanelRoot _overlayShadowPanelRoot;
        private IStudioAnalyticsService _studioAnalyticsService;
        private IPartInfoService _partIdInfoMapper;
        private IURLOpener _urlOpener;
        private string _myCollectionLearnMoreURL;

        /// <summary>
        /// Last fetched inventory. Null means nothing has been fetched since startup or logout,
        /// which forces the next fetch to count as a change.
        /// </summary>
        private List<MyPartsItem> _cachedMyParts;
        /// <summary>
        /// Order-sensitive fold of the item hashes. It is compared with the fold of a new fetch to
        /// detect changes without comparing item by item.
        /// </summary>
        private int _hashedCachedMyPartsList;

        public event Action MyCollectionPartsPaletteSynced;

        CancellationTokenSource _updateMyPartsCancellationTokenSource;
        /// <summary>
        /// Defaults to true, so the informing dialog shows once unless PlayerPrefs say otherwise.
        /// </summary>
        private bool _showInformingDialog = true;

        private MyCollectionPartsPaletteService(string myCollectionLearnMoreURL)
        {
            _myCollectionLearnMoreURL = myCollectionLearnMoreURL;
        }

        private static readonly YesNoDialogInitializationData k_informingDialogData = new YesNoDialogInitializationData
        {
            Text = "Studio now offers to sync PriviNex's My Collection Parts palette. " +
                   "Do you want to start building with your collection?",
            Title = "Connecting My Collection Parts Palette",
            YesText = "Display the palette",
            NoText = "Later",
            CenterAlign = false,
            PanelForOverlay = PanelForOverlayT.PanelForOverlay,
            SpaceY = 2
        };

        private static readonly YesNoDialogInitializationData k_removeMyCollectionPaletteDialogData = new YesNoDialogInitializationData
        {
            Text = "My Collection Parts palette contains your inventory information " +
                   "that you might not wish to keep on a public or shared computer. " +
                   "Do you want to remove the palette after sign out?",
            Title = "Remove My Collection Parts Palette",
            YesText = "Remove",
            NoText = "Keep",
            CenterAlign = false,
            PanelForOverlay = PanelForOverlayT.PanelForOverlay,
            SpaceY = 2
        };

        // This method should return false if we check and cachedMyParts 
        // does not change, which means no need to update the palette.
        private async UniTask<bool> UpdateMyParts(CancellationToken cancellationToken)
        {
            // A call while logged out returns false without sending a request, so no palette is
            // rebuilt.
            if(!_bffAccessTokenService.IsLoggedIn)
                return false;

            try
            {
                APIResponse<MyPartsResponseDTO> response = await _myInventoryAPI.GetMyPartsAsync(cancellationToken);
                // A failed status throws here and lands in the catch, which logs it and returns
                // false. The cache and the palette stay as they were.
                response.EnsureSuccessStatusCode();

                var newMyParts = new List<Studio.DataModel.BackendData.MyPartsItem>();
                int newHashCode = 0;
                foreach (var piece in response.Data.Items)
                {
                    var responseItem = piece.MapToDataModel();
                    newMyParts.Add(responseItem);
                    // Folding each item's hash into the previous result makes the value depend on
                    // order. For items with hashes a then b, the result is Combine(Combine(0, a),
                    // b).
                    newHashCode = HashCode.Combine(newHashCode, responseItem.GetHashCode());
                }

                // A change is assumed when there is no cache, when the counts differ or when the
                // hashes differ. Equal counts with equal hashes are treated as unchanged.
                if (_cachedMyParts == null || _cachedMyParts.Count != newMyParts.Count || _hashedCachedMyPartsList != newHashCode)
                {
                    _cachedMyParts = newMyParts;
                    _hashedCachedMyPartsList = newHashCode;
                    // Subscribers are told about the sync before UpdatePaletteAsync rebuilds the
                    // palette itself.
                    MyCollectionPartsPaletteSynced?.Invoke();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public async UniTask<bool> UpdatePaletteAsync()
        {
            // Cancels the token handed to any earlier call that is still waiting, then gives this
            // call a fresh one.
            _updateMyPartsCancellationTokenSource?.Cancel();
            _updateMyPartsCancellationTokenSource?.Dispose();
            _updateMyPartsCancellationTokenSource = new CancellationTokenSource();

            if(!await UpdateMyParts(_updateMyPartsCancellationTokenSource.Token)) return false;

            var palette = new List<BucketItem>();
            foreach (var piece in _cachedMyParts)
            {
                var blPartInfo = _partIdInfoMapper.GetFirstMappingInfoFromBLItemNo(piece.ItemNumber);
                // A part is skipped when its item number has no mapping info or its color id
                // yields a negative LDraw code, so one unknown part does not fail the whole
                // palette.
                if (blPartInfo == null) continue;

                var colorCode = _colorLibrary.GetLDrawColorCodeFromBLId(piece.Color);
                if (colorCode < 0) continue;

                var bucketItem = new BucketItem
                {
                    ColorCode = colorCode,
                    Description = blPartInfo.Description,
                    ModelName = piece.ItemNumber,
                    ModelFileName = blPartInfo.LDrawItemNo,
                    qty = piece.Quantity
                };

                palette.Add(bucketItem);
            }

            // The palette is replaced in one call with the filtered list, using each item's
            // Quantity as its count.
            _paletteDataBase.CreateOrUpdateMyPartsPalette(palette);
            return true;
        }

        public void CheckAndShowInformingDialog()
        {
            // Nothing is shown while any overlay shadow panel is open or the user is logged out.
            // These early returns leave the flag set, so a later signal tries again.
            if(!_showInformingDialog) return;
            if(_overlayShadowPanelRoot.HasAtLeastOneOverlayShadowPanel) return;
            if(!_bffAccessTokenService.IsLoggedIn) return;

            var dialog = _yesNoLearnMoreDialogFactory.Create(k_informingDialogData);
            // Only a yes answer makes this palette the default and reports the analytics event; a
            // no answer changes nothing.
            dialog.OnSubmit += isYes =>
            {
                if (isYes)
                {
                    _preferences.BLStudioConfig.DefaultPalette = _paletteDataBase.MyCollection.Name;
                    _studioAnalyticsService.ReportAnalyticsEvent(new MyCollectionPalette_InformingDialog());
                }
            };
            dialog.OnLearnMore += () =>
            {
                _urlOpener.OpenURL(_myCollectionLearnMoreURL);
            };
            // The flag is cleared and saved as soon as the dialog opens, not when it is answered,
            // so the dialog counts as shown even if it is never answered.
            _showInformingDialog = false;
            SaveToPlayerPrefs();
        }

        private void OnLoginStateChanged(LoginStateChangedSignal signal)
        {
            if (_bffAccessTokenService.IsLoggedIn)
            {
                // An empty palette is created at once, so it exists before the asynchronous fetch
                // fills it.
                _paletteDataBase.CreateOrUpdateMyPartsPalette(new List<BucketItem>());
                UpdatePaletteAsync().Forget();
            }
            else
            {
                _paletteDataBase.RemoveCachedMyCollectionPaletteFile();
                // Dropping the cache makes the fetch after the next login always count as a
                // change, even for an identical inventory.
                _cachedMyParts = null;
            }
        }

        public void ShowRemoveMyCollectionPaletteDialog()
        {
            // The removal offer only appears when inventory has been loaded and this palette is
            // the active one, checked by reference.
            if(_cachedMyParts is null || _cachedMyParts.Count == 0) return;
            if (!ReferenceEquals(_paletteDataBase.ActiveBuildingPalette, _paletteDataBase.MyCollection)) return;

            var dialog = _yesNoDialogStyle2Factory.Create(k_removeMyCollectionPaletteDialogData);
            dialog.OnSubmit += isYes =>
            {
                if (isYes)
                    _paletteDataBase.RemoveMyCollectionPalette();
            };
        }

        private void SaveToPlayerPrefs()
        {
            var data = new MyCollectionPaletteServiceConfigData();
            data.ShowInformingDialog = _showInformingDialog;
            PlayerPrefs.SetString(PlayerPrefKeyName , JsonConvert.SerializeObject(data));
        }

        private void LoadFromPlayerPrefs()
        {
            string jsonText = PlayerPrefs.GetString(PlayerPrefKeyName);
            // A missing key or an empty value keeps the current flag. A string that fails to
            // deserialize is logged and also keeps it.
            if (string.IsNullOrEmpty(jsonText)) return;
            try
            {
                var config = JsonConvert.DeserializeObject<MyCollectionPaletteServiceConfigData>(jsonText);
                if (config is not null)
                {
                    _showInformingDialog = config.ShowInformingDialog;

                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        [Inject]
        public void Init(IMyInventoryAPI myInventoryAPI, PaletteDataBase paletteDataBase, IColorLibrary colorLibrary,
            IBffAccessTokenService bffAccessTokenService,
            YesNoLearnMoreDialog_Factory yesNoLearnMoreDialogFactory,
            YesNoDialogStyle2_Factory yesNoDialogStyle2Factory, Preferences preferences,
            SignalBus signalBus, OverlayShadowPanelRoot overlayShadowPanelRoot, IStudioAnalyticsService studioAnalyticsService, IPartInfoService partIdInfoManager,
            IURLOpener urlOpener)
        {
            _myInventoryAPI = myInventoryAPI;
            _paletteDataBase = paletteDataBase;
            _colorLibrary = colorLibrary;
            _bffAccessTokenService = bffAccessTokenService;
            _yesNoLearnMoreDialogFactory = yesNoLearnMoreDialogFactory;
            _yesNoDialogStyle2Factory = yesNoDialogStyle2Factory;
            _preferences = preferences;
            _signalBus = signalBus;
            _overlayShadowPanelRoot = overlayShadowPanelRoot;
            _studioAnalyticsService = studioAnalyticsService;
            _partIdInfoMapper = partIdInfoManager;
            _urlOpener = urlOpener;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Subscribe<HomeScreenClosedSignal>(CheckAndShowInformingDialog);
            LoadFromPlayerPrefs();
        }

        public void Dispose()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Unsubscribe<HomeScreenClosedSignal>(CheckAndShowInformingDialog);
            // On shutdown, the cached palette file is deleted unless this palette is the active
            // one.
            if (!ReferenceEquals(_paletteDataBase.ActiveBuildingPalette, _paletteDataBase.MyCollection))
            {
                _paletteDataBase.RemoveCachedMyCollectionPaletteFile();
            }

            // Cancels any fetch still running so its result is no longer waited on.
            _updateMyPartsCancellationTokenSource?.Cancel();
            _updateMyPartsCancellationTokenSource?.Dispose();
        }
    }
}
