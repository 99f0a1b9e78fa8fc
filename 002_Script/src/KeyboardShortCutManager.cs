/*
 * Turns raw key presses into studio commands. OnGUI catches each key-down, and OnKey offers it to
 * the view stack as a shortcut event and then as a raw key event, then to static onKey listeners;
 * only if none of these consumes it does it look the key up in the key-string map and run the
 * matching action in HandleKey. Start builds that map in initDictionary from the preference store:
 * it seeds static shortcuts and, on a first run, platform defaults, then applies one-time upgrades
 * and removes duplicates before firing KeyboardShortcutsUpdatedSignal. Keyboard moves and
 * rotations turn arrow-style directions into camera-relative world axes and record each run of
 * presses in one undo action, which is dropped when the selection changes or undo/redo runs.
 * Zenject must call Init before Start, because initDictionary reads the injected preferences,
 * feature flags, map service and signal bus.
 */
using System;
using System.Collections.Generic;
using PriviNex.PartUtils;
using UnityEngine;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.FeatureManagement;
using Script.Services;
using Script.UI_Script.ActionPalette;
using Script.UndoRedo;
using Script.UndoRedo.Selectables;
using Script.Supports.Events;
using Script.Preference;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Connectivity;
using Studio.DataModel.Info;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI;
using Zenject;


/// <summary>
/// MonoBehaviour that owns the live shortcut map and dispatches keys; its static helpers (modifier
/// checks, axis mapping, IsKeyHandled) are public so they can be used without an instance.
/// </summary>
public class KeyboardShortCutManager : MonoBehaviour
{
    /// <summary>
    /// Signature of onKey listeners; a listener receives only the KeyCode, so one that cares about
    /// modifiers must query IsShift, IsCtrl, IsAlt or IsCommand itself.
    /// </summary>
    public delegate void KeyCodeDelegate(KeyCode key);
    /// <summary>
    /// Static event raised by OnKey after the view stack has declined a key and before the shortcut
    /// map is consulted; a listener that sets IsKeyHandled to true stops OnKey there. Subscribers
    /// are not tied to any instance, so they have to unsubscribe on their own.
    /// </summary>
    public static event KeyCodeDelegate onKey;

    /// <summary>
    /// The live instance: assigned at the end of Start and reset to null in OnDestroy, so it is
    /// null before Start runs and after the object is destroyed.
    /// </summary>
    public static KeyboardShortCutManager current;
    Dictionary<KeyboardShortcutItemT, string> _shortcutToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();

    /// <summary>
    /// Family name mapped to an ordered list of customizable items, filled once in initDictionary;
    /// list order is insertion order there, and the Mosaic and instruction-maker entries appear
    /// only if their feature flags were on at that moment.
    /// </summary>
    Dictionary<string, List<KeyboardShortcutItemT>> m_familyNameToCustomShortcutItemListDic = new Dictionary<string, List<KeyboardShortcutItemT>>();
    /// <summary>
    /// Key string to shortcut item, the table every lookup reads. Keys are lowercased
    /// modifier-plus-key strings such as "ctrl+a" or "space". After initDictionary this field
    /// refers to the dictionary object returned by the preference's KeyStringToShortcutItemDic, so
    /// edits made here go to that object.
    /// </summary>
    Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();

    /// <summary>
    /// The services below are set only by Init through Zenject and stay null until it runs; the
    /// code in this class uses them without null checks.
    /// </summary>
    IActionPaletteService _actionPaletteService;
    ISelectedColorService _selectedColorService;
    IBasePlatePreferences _basePlatePreferences;
    IBffAccessTokenService _bffAccessTokenService;
    IKeyboardShortcutsMapService _keyboardShortcutsMapService;
    Preferences _preferences;
    IRecentWidgetPreferences _recentWidgetPreferences;
    SelectionManager _selectionManager;
    FlexibleBrickManager _flexibleBrickManager;
    IFeatureFlags _featureFlags;
    private SignalBus _signalBus;
    /// <summary>
    /// Undo action for the current run of keyboard moves or rotations of non-brick selectables;
    /// created on the first press of a run, updated after each press, and set to null by
    /// HandleSelectionStateChanged so the next press opens a new undo step.
    /// </summary>
    TransformSelectablesAction _transformSelectablesAction;
    IViewStack _viewStack;
    /// <summary>
    /// These expose the live dictionaries themselves, not copies; a caller that edits them changes
    /// what lookups see without firing KeyboardShortcutsUpdatedSignal, which only UpdateShortcut
    /// and initDictionary fire.
    /// </summary>
    public Dictionary<string, List<KeyboardShortcutItemT>> FamilyNameToCustomShortcutItemListDic => m_familyNameToCustomShortcutItemListDic;
    public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic => m_keyStringToShortcutItemDic;

    /// <summary>
    /// Builds the family lists, points the key map at the stored preference map, seeds it, applies
    /// a one-time upgrade and two remaps, removes duplicates, then fires
    /// KeyboardShortcutsUpdatedSignal. Called once from Start; a second call would throw, since
    /// Dictionary.Add rejects family names that are already present.
    /// </summary>
    void initDictionary()
    {
        {
            // Each braced block builds one family; the list is added to the dictionary before it
            // is filled, which works because the dictionary stores the list reference.
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("BrickControl", list);
            list.Add(KeyboardShortcutItemT.ForceReleaseBrick);
            list.Add(KeyboardShortcutItemT.Escape);
            list.Add(KeyboardShortcutItemT.SelectAllParts);
            list.Add(KeyboardShortcutItemT.MoveRight);
            list.Add(KeyboardShortcutItemT.MoveLeft);
            list.Add(KeyboardShortcutItemT.MoveBack);
            list.Add(KeyboardShortcutItemT.MoveForward);
            list.Add(KeyboardShortcutItemT.Rotate90XForward);
            list.Add(KeyboardShortcutItemT.Rotate90XBackward);
            list.Add(KeyboardShortcutItemT.Rotate90CW);
            list.Add(KeyboardShortcutItemT.Rotate90CCW);
            list.Add(KeyboardShortcutItemT.Rotate45XForward);
            list.Add(KeyboardShortcutItemT.Rotate45XBackward);
            list.Add(KeyboardShortcutItemT.Rotate45CW);
            list.Add(KeyboardShortcutItemT.Rotate45CCW);
            list.Add(KeyboardShortcutItemT.MoveAnyDirection);
            list.Add(KeyboardShortcutItemT.MoveAnyDirection_WASD);
            list.Add(KeyboardShortcutItemT.EditSubmodelOrAssemblyOrFlexiblePart);
            list.Add(KeyboardShortcutItemT.AlignToLeft);
            list.Add(KeyboardShortcutItemT.AlignToRight);
            list.Add(KeyboardShortcutItemT.AlignToTop);
            list.Add(KeyboardShortcutItemT.AlignToBottom);
            list.Add(KeyboardShortcutItemT.AlignToNear);
            list.Add(KeyboardShortcutItemT.AlignToFar);
            list.Add(KeyboardShortcutItemT.Split);
            list.Add(KeyboardShortcutItemT.Merge);
            list.Add(KeyboardShortcutItemT.LockOrUnlockFlexiblePartControlPoint);
            list.Add(KeyboardShortcutItemT.UnlockAllFlexiblePartControlPoints);
        }
        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("File", list);
            list.Add(KeyboardShortcutItemT.New);
            list.Add(KeyboardShortcutItemT.Open);
            list.Add(KeyboardShortcutItemT.Save);
            list.Add(KeyboardShortcutItemT.SaveAs);
            list.Add(KeyboardShortcutItemT.Exit);
            list.Add(KeyboardShortcutItemT.ImportLDrawModel);
            list.Add(KeyboardShortcutItemT.ImportLEGOSet);
            list.Add(KeyboardShortcutItemT.Import3DModel);
            // Mosaic import and export join the File family only when this flag is on during
            // Start; the lists are not rebuilt later, so a later flag change is not reflected
            // here.
            if (_featureFlags.GetFlag(OptionalFeature.Mosaic))
            {
                list.Add(KeyboardShortcutItemT.ImportMosaic);
                list.Add(KeyboardShortcutItemT.ExportAsMosaic);
            }
            list.Add(KeyboardShortcutItemT.ExportAsLDrawModel);
            list.Add(KeyboardShortcutItemT.ExportAsLxfModel);
            list.Add(KeyboardShortcutItemT.ExportAsCollada);
            list.Add(KeyboardShortcutItemT.ExportToSketchFab);
            list.Add(KeyboardShortcutItemT.ExportAsPovRay);
            list.Add(KeyboardShortcutItemT.ExportAsCSV);
            list.Add(KeyboardShortcutItemT.ExportAsWantedListXML);
        }
        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("Edit", list);
            list.Add(KeyboardShortcutItemT.Undo);
            list.Add(KeyboardShortcutItemT.Redo);
            list.Add(KeyboardShortcutItemT.Cut);
            list.Add(KeyboardShortcutItemT.Copy);
            list.Add(KeyboardShortcutItemT.Delete);
            list.Add(KeyboardShortcutItemT.Paste);
            list.Add(KeyboardShortcutItemT.MirroredPaste);
            list.Add(KeyboardShortcutItemT.Delete_Alternative);
        }
        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("Model", list);
            list.Add(KeyboardShortcutItemT.AddStep);
            list.Add(KeyboardShortcutItemT.CreateIntoSubmodel);
            list.Add(KeyboardShortcutItemT.StepInto_EditSubmodel);
            list.Add(KeyboardShortcutItemT.ReleaseSubmodel);
            list.Add(KeyboardShortcutItemT.ReleaseAll);
            list.Add(KeyboardShortcutItemT.ViewSubmodel);
            list.Add(KeyboardShortcutItemT.ReturnToMainModel);
            list.Add(KeyboardShortcutItemT.ReturnToUpperModel);
            list.Add(KeyboardShortcutItemT.HideOrShow);
            list.Add(KeyboardShortcutItemT.ShowAll);
            list.Add(KeyboardShortcutItemT.ShowOnlySelectedBricks);
            list.Add(KeyboardShortcutItemT.ModelInfo);
            list.Add(KeyboardShortcutItemT.FlexibleBrickTool);
        }
        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("View", list);
            list.Add(KeyboardShortcutItemT.ZoomIn);
            list.Add(KeyboardShortcutItemT.ZoomOut);
            list.Add(KeyboardShortcutItemT.ZoomToFitModel);
            list.Add(KeyboardShortcutItemT.SetViewportOrigin);
            list.Add(KeyboardShortcutItemT.SetViewportOriginAsSelection);
            list.Add(KeyboardShortcutItemT.ShowOrHideRecentBrickPanel);
            list.Add(KeyboardShortcutItemT.ShowOrHideSidePanelPanels);
            list.Add(KeyboardShortcutItemT.EnterFullscreen);
            list.Add(KeyboardShortcutItemT.ShowOrHideBuildingPanelPanel);
            list.Add(KeyboardShortcutItemT.ShowOrHideGrid);
            list.Add(KeyboardShortcutItemT.TogglePerspective);
            list.Add(KeyboardShortcutItemT.SetCameraOrientationOfFront);
            list.Add(KeyboardShortcutItemT.SetCameraOrientationOfBack);
            list.Add(KeyboardShortcutItemT.SetCameraOrientationOfLeft);
            list.Add(KeyboardShortcutItemT.SetCameraOrientationOfRight);
            list.Add(KeyboardShortcutItemT.SetCameraOrientationOfTop);
            list.Add(KeyboardShortcutItemT.SetCameraOrientationOfBottom);
            list.Add(KeyboardShortcutItemT.SetCameraOrientationOfOrthogonal);
            list.Add(KeyboardShortcutItemT.WebMouseButton4Click);
            list.Add(KeyboardShortcutItemT.WebMouseButton5Click);
        }
        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("PriviNex", list);
            list.Add(KeyboardShortcutItemT.LogInOrOut);
            list.Add(KeyboardShortcutItemT.UploadToMyBaseplate);
            list.Add(KeyboardShortcutItemT.GotoMyBaseplate);
            list.Add(KeyboardShortcutItemT.BuildTogether);
            list.Add(KeyboardShortcutItemT.AddToWantedList);
        }
        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("Toolbar", list);
            list.Add(KeyboardShortcutItemT.SelectionToolSelect);
            list.Add(KeyboardShortcutItemT.SelectionToolColor);
            list.Add(KeyboardShortcutItemT.SelectionToolType);
            list.Add(KeyboardShortcutItemT.SelectionToolColorNType);
            list.Add(KeyboardShortcutItemT.SelectionToolConnected);
            list.Add(KeyboardShortcutItemT.SelectionToolCycle);
            list.Add(KeyboardShortcutItemT.InvertSelection);
            list.Add(KeyboardShortcutItemT.RotationToolChoice);
            list.Add(KeyboardShortcutItemT.MoveTool);
            list.Add(KeyboardShortcutItemT.HingeTool);
            list.Add(KeyboardShortcutItemT.CloneTool);
            list.Add(KeyboardShortcutItemT.HideTool);
            list.Add(KeyboardShortcutItemT.ConnectTool);
            list.Add(KeyboardShortcutItemT.PaintBucket);
            list.Add(KeyboardShortcutItemT.EyeDropper);
            list.Add(KeyboardShortcutItemT.ToggleSnapin);
            list.Add(KeyboardShortcutItemT.ToggleCollisionCheck);
            list.Add(KeyboardShortcutItemT.ToggleGridToType1);
            list.Add(KeyboardShortcutItemT.ToggleGridToType2);
            list.Add(KeyboardShortcutItemT.ToggleGridToType3);
            list.Add(KeyboardShortcutItemT.ToggleGridToMicro);
            list.Add(KeyboardShortcutItemT.SnapSelectingBricks);
            list.Add(KeyboardShortcutItemT.Render);
            list.Add(KeyboardShortcutItemT.AddToRenderQueue);
            // The instruction-maker entry follows the same rule: the flag is read once, when the
            // Toolbar family is built.
            if (_featureFlags.GetFlag(OptionalFeature.InstructionMaker))
            {
                list.Add(KeyboardShortcutItemT.InstMaker);
            }
            list.Add(KeyboardShortcutItemT.Preferences);
        }

        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("BuildingPalette", list);
            list.Add(KeyboardShortcutItemT.ExpandOrCollapse);
            list.Add(KeyboardShortcutItemT.SwitchBuildingPaletteMode);
            list.Add(KeyboardShortcutItemT.Find);
            list.Add(KeyboardShortcutItemT.ExpandAllBuckets);
            list.Add(KeyboardShortcutItemT.CollapseAllBuckets);
        }

        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("ColorPalette", list);
            list.Add(KeyboardShortcutItemT.OpenColorPalette);
            list.Add(KeyboardShortcutItemT.ColorPickerForBuildingPalette);

            list.Add(KeyboardShortcutItemT.FavoriteSlot1);
            list.Add(KeyboardShortcutItemT.FavoriteSlot2);
            list.Add(KeyboardShortcutItemT.FavoriteSlot3);
            list.Add(KeyboardShortcutItemT.FavoriteSlot4);
            list.Add(KeyboardShortcutItemT.FavoriteSlot5);
            list.Add(KeyboardShortcutItemT.FavoriteSlot6);
            list.Add(KeyboardShortcutItemT.FavoriteSlot7);
            list.Add(KeyboardShortcutItemT.FavoriteSlot8);
            list.Add(KeyboardShortcutItemT.FavoriteSlot9);

            list.Add(KeyboardShortcutItemT.Favorite1);
            list.Add(KeyboardShortcutItemT.Favorite2);
            list.Add(KeyboardShortcutItemT.Favorite3);
            list.Add(KeyboardShortcutItemT.Favorite4);
            list.Add(KeyboardShortcutItemT.Favorite5);
            list.Add(KeyboardShortcutItemT.Favorite6);
            list.Add(KeyboardShortcutItemT.Favorite7);
            list.Add(KeyboardShortcutItemT.Favorite8);
            list.Add(KeyboardShortcutItemT.Favorite9);
            list.Add(KeyboardShortcutItemT.Favorite10);
            list.Add(KeyboardShortcutItemT.Favorite11);
            list.Add(KeyboardShortcutItemT.Favorite12);
            list.Add(KeyboardShortcutItemT.Favorite13);
            list.Add(KeyboardShortcutItemT.Favorite14);
            list.Add(KeyboardShortcutItemT.Favorite15);
            list.Add(KeyboardShortcutItemT.Favorite16);
            list.Add(KeyboardShortcutItemT.Favorite17);
            list.Add(KeyboardShortcutItemT.Favorite18);
            list.Add(KeyboardShortcutItemT.Favorite19);
            list.Add(KeyboardShortcutItemT.Favorite20);
            list.Add(KeyboardShortcutItemT.Favorite21);
            list.Add(KeyboardShortcutItemT.Favorite22);
            list.Add(KeyboardShortcutItemT.Favorite23);
            list.Add(KeyboardShortcutItemT.Favorite24);
            list.Add(KeyboardShortcutItemT.Favorite25);
            list.Add(KeyboardShortcutItemT.Favorite26);
            list.Add(KeyboardShortcutItemT.Favorite27);
        }

        {
            List<KeyboardShortcutItemT> list = new List<KeyboardShortcutItemT>();
            m_familyNameToCustomShortcutItemListDic.Add("Etc", list);
            list.Add(KeyboardShortcutItemT.CloseTab);
            list.Add(KeyboardShortcutItemT.ToggleShowByStep);
            list.Add(KeyboardShortcutItemT.GotoPreviousStep);
            list.Add(KeyboardShortcutItemT.GotoNextStep);
            list.Add(KeyboardShortcutItemT.SearchOutOfSelectedColors);
            list.Add(KeyboardShortcutItemT.SearchWarningParts);
            list.Add(KeyboardShortcutItemT.ToggleBrickId);
            list.Add(KeyboardShortcutItemT.TestStabilityFromYminus);
            list.Add(KeyboardShortcutItemT.DeleteRenderingDataAndReload);
            list.Add(KeyboardShortcutItemT.RulerTool);
        }

        // From here on the field refers to the preference's dictionary instead of the empty one
        // created with the object; every seed, upgrade and remap below writes into that object.
        m_keyStringToShortcutItemDic = _preferences.KeyboardShortcutPref.KeyStringToShortcutItemDic;

        bool isFirst = false;
        // An empty stored map marks a first run, and only then are the full platform defaults
        // added. The count is taken before InitStaticShortcuts, so the static entries added next
        // cannot hide a first run.
        isFirst = (m_keyStringToShortcutItemDic.Count == 0);
        // Static shortcuts go in before the platform defaults. resetCustomShortcut_* uses Add,
        // which throws on an existing key, so none of its key strings may also be a static key
        // string.
        InitStaticShortcuts();
        // Mac editor and player get the Cmd-based defaults; every other platform gets the
        // Ctrl-based ones.
        if (Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (isFirst)
            {
                resetCustomShortcut_Mac();
                // UpdateDate is compared against 1: below 1 triggers the upgrade branch, which
                // then sets it to 1. Setting it here marks a freshly seeded map as already holding
                // those bindings.
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
            }
            else if (_preferences.KeyboardShortcutPref.UpdateDate < 1)
            {
                // Upgrade for a stored map whose UpdateDate is below 1. It writes nine control
                // bindings through the indexer, so each key string is taken over by its item even
                // if another item held it, and it raises UpdateDate so the branch is not taken
                // again while the value stays at 1 or more.
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
                // Key strings are the lowercased KeyCode enum name with optional modifier
                // prefixes: KeyCode.Space gives "space" and "Cmd+" + KeyCode.A gives "cmd+a".
                m_keyStringToShortcutItemDic[KeyCode.Space.ToString().ToLower()] = KeyboardShortcutItemT.ForceReleaseBrick;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.A).ToLower()] = KeyboardShortcutItemT.SelectAllParts;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.F).ToLower()] = KeyboardShortcutItemT.Find;
                // The enum names, not the typed characters, form the strings: ("Cmd+" +
                // KeyCode.Equals).ToLower() is "cmd+equals", and KeyCode.Alpha0 gives
                // "cmd+alpha0".
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Equals).ToLower()] = KeyboardShortcutItemT.ZoomIn;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Minus).ToLower()] = KeyboardShortcutItemT.ZoomOut;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Alpha0).ToLower()] = KeyboardShortcutItemT.ZoomToFitModel;
                m_keyStringToShortcutItemDic[KeyCode.Tab.ToString().ToLower()] = KeyboardShortcutItemT.ExpandOrCollapse;
                m_keyStringToShortcutItemDic[("Shift+Cmd+" + KeyCode.Equals).ToLower()] = KeyboardShortcutItemT.ExpandAllBuckets;
                m_keyStringToShortcutItemDic[("Shift+Cmd+" + KeyCode.Minus).ToLower()] = KeyboardShortcutItemT.CollapseAllBuckets;
            }
        }
        else
        {
            if (isFirst)
            {
                // Non-Mac defaults, the same shapes as the Mac block with "Ctrl+" in place of
                // "Cmd+".
                resetCustomShortcut_Win();
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
            }

            // This is a separate if rather than an else-if, but on a first run UpdateDate has just
            // been set to 1, so the upgrade is skipped there just as it is on Mac.
            if (_preferences.KeyboardShortcutPref.UpdateDate < 1)
            {
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
                m_keyStringToShortcutItemDic[KeyCode.Space.ToString().ToLower()] = KeyboardShortcutItemT.ForceReleaseBrick;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.A).ToLower()] = KeyboardShortcutItemT.SelectAllParts;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.F).ToLower()] = KeyboardShortcutItemT.Find;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Equals).ToLower()] = KeyboardShortcutItemT.ZoomIn;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Minus).ToLower()] = KeyboardShortcutItemT.ZoomOut;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Alpha0).ToLower()] = KeyboardShortcutItemT.ZoomToFitModel;
                m_keyStringToShortcutItemDic[KeyCode.Tab.ToString().ToLower()] = KeyboardShortcutItemT.ExpandOrCollapse;
                m_keyStringToShortcutItemDic[("Shift+Ctrl+" + KeyCode.Equals).ToLower()] = KeyboardShortcutItemT.ExpandAllBuckets;
                m_keyStringToShortcutItemDic[("Shift+Ctrl+" + KeyCode.Minus).ToLower()] = KeyboardShortcutItemT.CollapseAllBuckets;
            }
        }

        // Reverse view from item to key string, used only by the two remaps below. TryAdd keeps
        // the first key string met for each item, so an item bound to several keys is represented
        // by one of them.
        Dictionary<KeyboardShortcutItemT, string> itemTtoKeyString = new Dictionary<KeyboardShortcutItemT, string>();
        foreach (KeyValuePair<string, KeyboardShortcutItemT> p in m_keyStringToShortcutItemDic)
        {
            itemTtoKeyString.TryAdd(p.Value, p.Key);
        }

        // If HingeTool is stored under an empty key string, the key bound to MoveAnyDirection_WASD
        // is handed to HingeTool; because the indexer overwrites that entry, MoveAnyDirection_WASD
        // loses the key.
        string hingeTool;
        if (itemTtoKeyString.TryGetValue(KeyboardShortcutItemT.HingeTool, out hingeTool))
        {
            if (string.IsNullOrEmpty(hingeTool))
            {
                string moveAnyDirection_WASD;
                if (itemTtoKeyString.TryGetValue(KeyboardShortcutItemT.MoveAnyDirection_WASD, out moveAnyDirection_WASD))
                {
                    if (!string.IsNullOrEmpty(moveAnyDirection_WASD))
                    {
                        m_keyStringToShortcutItemDic[moveAnyDirection_WASD] = KeyboardShortcutItemT.HingeTool;
                    }
                }
            }
        }

        // The same rule for MoveTool: when its stored key string is empty, it takes over the key
        // bound to MoveAnyDirection.
        string moveTool;
        if (itemTtoKeyString.TryGetValue(KeyboardShortcutItemT.MoveTool, out moveTool))
        {
            if (string.IsNullOrEmpty(moveTool))
            {
                string moveAnyDirection;
                if (itemTtoKeyString.TryGetValue(KeyboardShortcutItemT.MoveAnyDirection, out moveAnyDirection))
                {
                    if (!string.IsNullOrEmpty(moveAnyDirection))
                    {
                        m_keyStringToShortcutItemDic[moveAnyDirection] = KeyboardShortcutItemT.MoveTool;
                    }
                }
            }
        }

        // Runs after the remaps, so any non-static item they leave with a second key string is cut
        // back to one.
        removeDuplicatedKeyMap();
        // Fired once the map is final so listeners see a complete table. current is still unset at
        // this point, because Start assigns it only after initDictionary returns.
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }

    /// <summary>
    /// Copies the static bindings from the map service into the given dictionary, or into the live
    /// map when none is passed. TryAdd keeps any binding already stored under the same key string,
    /// so existing entries win.
    /// </summary>
    private void InitStaticShortcuts(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // The "escape" key string is used as the marker that the static set was injected: when it
        // is present nothing is added, so a map that holds "escape" but lacks other static entries
        // is not topped up.
        if (keyStringToShortcutItemDic.ContainsKey(KeyCode.Escape.ToString().ToLower()))
        {
            //already injection the static shortcuts
            return;
        }

        foreach (var pair in _keyboardShortcutsMapService.StaticKeyStringToShortcutItemDic)
        {
            keyStringToShortcutItemDic.TryAdd(pair.Key, pair.Value);
        }
    }


    /// <summary>
    /// Writes the Cmd-based default bindings into the given dictionary, or into the live map when
    /// null. Add throws on a key string that is already present, so the target may hold only
    /// entries that differ from all of these; the callers pass an empty map that has just received
    /// the static entries.
    /// </summary>
    void resetCustomShortcut_Mac(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // control
        keyStringToShortcutItemDic.Add(KeyCode.Space.ToString().ToLower(), KeyboardShortcutItemT.ForceReleaseBrick);
        // Prefix case does not matter because every string is lowercased, so "shift+Cmd+" and
        // "Shift+Cmd+" give the same key. Prefix order does matter: it must match the string
        // GetShortcutString builds, or the lookup misses.
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.A).ToLower(), KeyboardShortcutItemT.SelectAllParts);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.F).ToLower(), KeyboardShortcutItemT.Find);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Equals).ToLower(), KeyboardShortcutItemT.ZoomIn);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Minus).ToLower(), KeyboardShortcutItemT.ZoomOut);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Alpha0).ToLower(), KeyboardShortcutItemT.ZoomToFitModel);
        keyStringToShortcutItemDic.Add(KeyCode.Tab.ToString().ToLower(), KeyboardShortcutItemT.ExpandOrCollapse);
        keyStringToShortcutItemDic.Add(("Shift+Cmd+" + KeyCode.Equals).ToLower(), KeyboardShortcutItemT.ExpandAllBuckets);
        keyStringToShortcutItemDic.Add(("Shift+Cmd+" + KeyCode.Minus).ToLower(), KeyboardShortcutItemT.CollapseAllBuckets);
        // for move tool
        if (_preferences.BLStudioConfig.KeysetForArrow == KeySetT.Move)
        {
            // Arrows get the move set when KeysetForArrow is Move, and the rotate set for any
            // other value. The rotate set also binds shift+arrow to the 45-degree turns. MoveRight
            // sits on LeftArrow here, and HandleKey passes MoveRight to HandleMove as LeftArrow,
            // so the pairing holds end to end.
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcutItemT.MoveRight);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcutItemT.MoveLeft);
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcutItemT.MoveBack);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcutItemT.MoveForward);
        }
        else
        {
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate90CW);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate90CCW);
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate90XForward);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate90XBackward);

            // ("shift+" + KeyCode.LeftArrow.ToString()).ToLower() gives "shift+leftarrow".
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.LeftArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45CW);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.RightArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45CCW);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.UpArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45XForward);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.DownArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45XBackward);
        }

        // for WASD 
        if (_preferences.BLStudioConfig.KeysetForAWSD != _preferences.BLStudioConfig.KeysetForArrow) // if they are same, ignore this step,
                                                                                                     // it doesn't matter because these above are overrided.
        {
            // Reached only when the two keysets differ, so WASD gets the opposite of the arrows.
            // With arrows on Move and WASD on Rotate, W/A/S/D and shift+W/A/S/D are bound to
            // rotations.
            if (_preferences.BLStudioConfig.KeysetForAWSD == KeySetT.Move)
            {
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.MoveRight);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.MoveLeft);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.MoveBack);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.MoveForward);
            }
            else
            {
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.Rotate90CW);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.Rotate90CCW);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.Rotate90XForward);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.Rotate90XBackward);

                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.A.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45CW);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.D.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45CCW);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.W.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45XForward);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.S.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45XBackward);
            }
        }

        // Catches the case where the keysets are equal and the block above was skipped. With both
        // on Rotate, the arrows rotate and WASD moves through this fallback; with both on Move,
        // both sets move.
        if (keyStringToShortcutItemDic.ContainsKey(KeyCode.A.ToString().ToLower()) == false)
        {//이동이나 회전 둘 중에 하나가 할당되어 있지 않은 경우, 기본값으로 이동을 할당한다.
            keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.MoveRight);
            keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.MoveLeft);
            keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.MoveBack);
            keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.MoveForward);
        }


        // T and R open the translation and rotation action palettes, through MoveAnyDirection and
        // MoveAnyDirection_WASD in HandleKey.
        keyStringToShortcutItemDic.Add(KeyCode.T.ToString().ToLower(), KeyboardShortcutItemT.MoveAnyDirection);
        keyStringToShortcutItemDic.Add(KeyCode.R.ToString().ToLower(), KeyboardShortcutItemT.MoveAnyDirection_WASD);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.T).ToLower(), KeyboardShortcutItemT.AddStep);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.G).ToLower(), KeyboardShortcutItemT.CreateIntoSubmodel);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.U).ToLower(), KeyboardShortcutItemT.ReleaseSubmodel);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.U).ToLower(), KeyboardShortcutItemT.ReleaseAll);
        keyStringToShortcutItemDic.Add(("Cmd+Alt+" + KeyCode.G).ToLower(), KeyboardShortcutItemT.ViewSubmodel);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.L).ToLower(), KeyboardShortcutItemT.HideOrShow);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.L).ToLower(), KeyboardShortcutItemT.ShowAll);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Slash).ToLower(), KeyboardShortcutItemT.ShowOrHideBuildingPanelPanel);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.B).ToLower(), KeyboardShortcutItemT.ShowOrHideGrid);
        // Bare keys such as "backquote" and "keypad1" fire with no modifier. Keypad keys have
        // their own KeyCodes, so they do not collide with the Alpha number-row keys.
        keyStringToShortcutItemDic.Add((KeyCode.BackQuote).ToString().ToLower(), KeyboardShortcutItemT.TogglePerspective);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad1).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfFront);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad2).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfBack);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad3).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfLeft);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad4).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfRight);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad5).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfTop);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad6).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfBottom);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad7).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfOrthogonal);

        // toolbar
        keyStringToShortcutItemDic.Add((KeyCode.V).ToString().ToLower(), KeyboardShortcutItemT.SelectionToolSelect);
        // "v" and "shift+v" are separate strings, so plain V picks the Select tool and shift+V
        // cycles selection modes.
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectionToolCycle);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.InvertSelection);
        // Plain B chooses the rotation tool, while "cmd+b" toggles the grid; only the modifier
        // keeps them apart.
        keyStringToShortcutItemDic.Add((KeyCode.B).ToString().ToLower(), KeyboardShortcutItemT.RotationToolChoice);
        keyStringToShortcutItemDic.Add((KeyCode.M).ToString().ToLower(), KeyboardShortcutItemT.MoveTool);
        keyStringToShortcutItemDic.Add((KeyCode.H).ToString().ToLower(), KeyboardShortcutItemT.HingeTool);
        keyStringToShortcutItemDic.Add((KeyCode.C).ToString().ToLower(), KeyboardShortcutItemT.CloneTool);
        keyStringToShortcutItemDic.Add((KeyCode.L).ToString().ToLower(), KeyboardShortcutItemT.HideTool);
        // The Mac set has no ToggleBrickId binding; the Ctrl set binds it to ctrl+alt+F12.
        keyStringToShortcutItemDic.Add(("Cmd+alt+" + KeyCode.C).ToLower(), KeyboardShortcutItemT.ToggleCollisionCheck);
        
        // Plain F sets the viewport origin at the hovered point; shift+F centers it on the
        // selection.
        keyStringToShortcutItemDic.Add((KeyCode.F).ToString().ToLower(), KeyboardShortcutItemT.SetViewportOrigin);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.F).ToLower(), KeyboardShortcutItemT.SetViewportOriginAsSelection);

        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.S).ToLower(), KeyboardShortcutItemT.Split);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.M).ToLower(), KeyboardShortcutItemT.Merge);

        // cmd+r switches the building palette mode and cmd+w closes the current tab.
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.R).ToLower(), KeyboardShortcutItemT.SwitchBuildingPaletteMode);

        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.W).ToLower(), KeyboardShortcutItemT.CloseTab);
    }


    /// <summary>
    /// Ctrl-based twin of resetCustomShortcut_Mac with the same rules: the target defaults to the
    /// live map when null, and Add throws on a key string that is already present.
    /// </summary>
    void resetCustomShortcut_Win(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // control
        keyStringToShortcutItemDic.Add(KeyCode.Space.ToString().ToLower(), KeyboardShortcutItemT.ForceReleaseBrick);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.A).ToLower(), KeyboardShortcutItemT.SelectAllParts);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.F).ToLower(), KeyboardShortcutItemT.Find);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Equals).ToLower(), KeyboardShortcutItemT.ZoomIn);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Minus).ToLower(), KeyboardShortcutItemT.ZoomOut);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Alpha0).ToLower(), KeyboardShortcutItemT.ZoomToFitModel);
        keyStringToShortcutItemDic.Add(KeyCode.Tab.ToString().ToLower(), KeyboardShortcutItemT.ExpandOrCollapse);
        keyStringToShortcutItemDic.Add(("Shift+Ctrl+" + KeyCode.Equals).ToLower(), KeyboardShortcutItemT.ExpandAllBuckets);
        keyStringToShortcutItemDic.Add(("Shift+Ctrl+" + KeyCode.Minus).ToLower(), KeyboardShortcutItemT.CollapseAllBuckets);
        // for move tool
        if (_preferences.BLStudioConfig.KeysetForArrow == KeySetT.Move)
        {
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcutItemT.MoveRight);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcutItemT.MoveLeft);
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcutItemT.MoveBack);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcutItemT.MoveForward);
        }
        else
        {
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate90CW);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate90CCW);
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate90XForward);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate90XBackward);

            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.LeftArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45CW);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.RightArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45CCW);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.UpArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45XForward);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.DownArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45XBackward);
        }

        // for WASD 
        if (_preferences.BLStudioConfig.KeysetForAWSD != _preferences.BLStudioConfig.KeysetForArrow) // if they are same, ignore this step,
                                                                                                     // it doesn't matter because these above are overrided.
        {
            // Same keyset rule as on Mac: WASD is bound here only when its keyset differs from the
            // arrows', and otherwise the fallback below gives it movement.
            if (_preferences.BLStudioConfig.KeysetForAWSD == KeySetT.Move)
            {
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.MoveRight);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.MoveLeft);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.MoveBack);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.MoveForward);
            }
            else
            {
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.Rotate90CW);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.Rotate90CCW);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.Rotate90XForward);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.Rotate90XBackward);

                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.A.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45CW);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.D.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45CCW);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.W.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45XForward);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.S.ToString()).ToLower(), KeyboardShortcutItemT.Rotate45XBackward);
            }
        }

        if (keyStringToShortcutItemDic.ContainsKey(KeyCode.A.ToString().ToLower()) == false)
        {//이동이나 회전 둘 중에 하나가 할당되어 있지 않은 경우, 기본값으로 이동을 할당한다.
            keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.MoveRight);
            keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.MoveLeft);
            keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.MoveBack);
            keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.MoveForward);
        }


        keyStringToShortcutItemDic.Add(KeyCode.T.ToString().ToLower(), KeyboardShortcutItemT.MoveAnyDirection);
        keyStringToShortcutItemDic.Add(KeyCode.R.ToString().ToLower(), KeyboardShortcutItemT.MoveAnyDirection_WASD);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.T).ToLower(), KeyboardShortcutItemT.AddStep);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.G).ToLower(), KeyboardShortcutItemT.CreateIntoSubmodel);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.U).ToLower(), KeyboardShortcutItemT.ReleaseSubmodel);
        keyStringToShortcutItemDic.Add(("Shift+Ctrl+" + KeyCode.U).ToLower(), KeyboardShortcutItemT.ReleaseAll);
        keyStringToShortcutItemDic.Add(("Ctrl+Alt+" + KeyCode.G).ToLower(), KeyboardShortcutItemT.ViewSubmodel);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.L).ToLower(), KeyboardShortcutItemT.HideOrShow);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.L).ToLower(), KeyboardShortcutItemT.ShowAll);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Slash).ToLower(), KeyboardShortcutItemT.ShowOrHideBuildingPanelPanel);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.B).ToLower(), KeyboardShortcutItemT.ShowOrHideGrid);
        keyStringToShortcutItemDic.Add((KeyCode.BackQuote).ToString().ToLower(), KeyboardShortcutItemT.TogglePerspective);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad1).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfFront);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad2).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfBack);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad3).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfLeft);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad4).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfRight);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad5).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfTop);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad6).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfBottom);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad7).ToString().ToLower(), KeyboardShortcutItemT.SetCameraOrientationOfOrthogonal);

        // toolbar
        keyStringToShortcutItemDic.Add((KeyCode.V).ToString().ToLower(), KeyboardShortcutItemT.SelectionToolSelect);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.SelectionToolCycle);
        // Invert selection needs both Shift and Ctrl; the string is "shift+ctrl+v", distinct from
        // "shift+v".
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.V).ToLower(), KeyboardShortcutItemT.InvertSelection);
        keyStringToShortcutItemDic.Add((KeyCode.B).ToString().ToLower(), KeyboardShortcutItemT.RotationToolChoice);
        keyStringToShortcutItemDic.Add((KeyCode.M).ToString().ToLower(), KeyboardShortcutItemT.MoveTool);
        keyStringToShortcutItemDic.Add((KeyCode.H).ToString().ToLower(), KeyboardShortcutItemT.HingeTool);
        keyStringToShortcutItemDic.Add((KeyCode.C).ToString().ToLower(), KeyboardShortcutItemT.CloneTool);
        keyStringToShortcutItemDic.Add((KeyCode.L).ToString().ToLower(), KeyboardShortcutItemT.HideTool);
        keyStringToShortcutItemDic.Add(("Ctrl+alt+" + KeyCode.C).ToLower(), KeyboardShortcutItemT.ToggleCollisionCheck);
        // Found only in this set: ctrl+alt+F12 toggles the part-id display through ToggleBrickId.
        keyStringToShortcutItemDic.Add(("Ctrl+alt+" + KeyCode.F12).ToLower(), KeyboardShortcutItemT.ToggleBrickId);

        keyStringToShortcutItemDic.Add((KeyCode.F).ToString().ToLower(), KeyboardShortcutItemT.SetViewportOrigin);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.F).ToLower(), KeyboardShortcutItemT.SetViewportOriginAsSelection);

        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.S).ToLower(), KeyboardShortcutItemT.Split);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.M).ToLower(), KeyboardShortcutItemT.Merge);

        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.R).ToLower(), KeyboardShortcutItemT.SwitchBuildingPaletteMode);

        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.W).ToLower(), KeyboardShortcutItemT.CloseTab);
    }


    /// <summary>
    /// Leaves each non-static item at most one key string. The first key met while enumerating
    /// wins, and later keys for the same item are removed. If "a" and "leftarrow" both map to a
    /// non-static MoveRight, one of them stays and the other is dropped.
    /// </summary>
    private void removeDuplicatedKeyMap(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        var itemTypeToKeyString = new Dictionary<KeyboardShortcutItemT, string>();
        // Keys are collected and removed in a second loop because removing from a Dictionary while
        // enumerating it throws InvalidOperationException.
        var duplicatedKeyString = new List<string>();
        foreach ( var pair in keyStringToShortcutItemDic )
        {
            // Static shortcuts are skipped entirely: they never claim an item slot and are never
            // removed, so a static item may keep several keys.
            if ( pair.Value.IsStaticShortcut() ) continue;
            if ( !itemTypeToKeyString.ContainsKey(pair.Value) )
            {
                itemTypeToKeyString[pair.Value] = pair.Key;
            }
            else
            {
                duplicatedKeyString.Add(pair.Key);
            }
        }

        foreach ( var key in duplicatedKeyString )
        {
            keyStringToShortcutItemDic.Remove(key);
        }
    }



    /// <summary>
    /// Reports whether newKeyString may be assigned to item: false only when the string is already
    /// bound to a different item. Unbound strings pass, and so do strings already bound to the same
    /// item; checking "ctrl+s" for Save while "ctrl+s" is Save returns true. Static bindings are
    /// checked too, because they live in the same map.
    /// </summary>
    public bool CheckIsValid(KeyboardShortcutItemT item, string newKeyString)
    {
        KeyboardShortcutItemT checkIsExistKeyMapData;
        if ( KeyStringToShortcutItemDic.TryGetValue(newKeyString, out checkIsExistKeyMapData)
         && checkIsExistKeyMapData != item )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Replaces the live map's contents with the given entries and fires
    /// KeyboardShortcutsUpdatedSignal. The dictionary object is cleared and refilled rather than
    /// swapped, so anything holding a reference to it, including the object taken from preferences,
    /// sees the new table. Passing that same dictionary would leave it empty, since Clear runs
    /// before the copy.
    /// </summary>
    public void UpdateShortcut( Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic )
    {
        m_keyStringToShortcutItemDic.Clear();
        foreach ( var tuple in keyStringToShortcutItemDic )
        {
            // Add cannot hit a duplicate here because the source is itself a dictionary. Static
            // entries survive only if the caller's dictionary contains them.
            m_keyStringToShortcutItemDic.Add(tuple.Key, tuple.Value);
        }

        this._shortcutToKeyStringDic.Clear();

        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }


    /// <summary>
    /// Entry point for each key-down from OnGUI and for Delete_Alternative. It stops at the first
    /// stage that consumes the key: the view stack with a shortcut event, the view stack with a raw
    /// key event, onKey listeners through IsKeyHandled, an active NGUI tag filter, and finally
    /// either the limited text-box handlers or HandleKey.
    /// </summary>
    public void OnKey(GameObject obj, KeyCode key)
    {
        // With IgnoreEvent set, every key is dropped before any stage, the view stack included.
        if (IgnoreEvent == true)
        {
            return;
        }

        // IsKeyHandled is static and reset for every key, so a flag left set by an earlier key
        // cannot swallow this one.
        IsKeyHandled = false;

        KeyboardShortcutItemT shortCut;
        // A key with no mapping skips the shortcut-event stage and goes straight to the raw key
        // event.
        if (TryGetShortcutItem(key, out shortCut))
        {
            // Pooled event; the using block disposes it on every exit path, the early return
            // included.
            using (StudioKeyboardShortcutEvent e = StudioKeyboardShortcutEvent.GetPooled(shortCut))
            {
                // A view that handles the shortcut ends all further processing, the raw key event
                // below included.
                if (_viewStack.HandleCustomEvent(e))
                {
                    return;
                }
            }
        }

        // Views still receive the raw key when it maps to a shortcut that no view handled.
        using (NGUIKeyDownEvent e = NGUIKeyDownEvent.GetPooled(key))
        {
            if (_viewStack.HandleCustomEvent(e))
            {
                return;
            }
        }

        // Static listeners run only when no view consumed the key; they report consumption through
        // IsKeyHandled, not a return value.
        onKey?.Invoke(key);
        
        if (IsKeyHandled)
        {
            return;
        }

        // While NGUI has any tag filter registered, shortcut handling is suspended.
        if (UICamera.filterEventNotifyByTag.Count != 0)
        {
            return;
        }

        // While a text input has focus, only a few shortcuts run, chosen per platform; everywhere
        // else the full HandleKey dispatch applies.
        if (IsFocusInTextBox())
        {
            if (Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                handleKey_inTextBox_Mac(key);
            }
            else
            {
                handleKey_inTextBox_Window(key);
            }
        }
        else
        {
            HandleKey(key);
        }
    }

    /// <summary>
    /// Hooked to selection changes and to undo/redo in Start. Clearing both undo actions makes the
    /// next keyboard move or rotation open a new undo step instead of extending the previous one.
    /// </summary>
    private void HandleSelectionStateChanged()
    {
        transformBricksAction = null;
        _transformSelectablesAction = null;
    }

    /// <summary>
    /// In a focused Mac text box only Tab and Escape are acted on; every other key is left to the
    /// input.
    /// </summary>
    public void handleKey_inTextBox_Mac(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.Tab:
                // Tab reaches HandleKey only when it is currently mapped to ExpandOrCollapse with
                // the modifiers held now; otherwise it stays with the text box.
                if (GetShortcutItem(key) == KeyboardShortcutItemT.ExpandOrCollapse)
                {
                    HandleKey(key);
                }
                return;
            case KeyCode.Escape:
                // Escape moves NGUI's selection to the first child of the object named
                // "Viewports", which takes focus out of the text box.
                UICamera.selectedObject = UnityEngine.GameObject.Find("Viewports").transform.GetChild(0).gameObject;
                return;
        }
    }

    public static bool IsFocusInTextBox()
    {
        // Focus counts as a text box when NGUI's selected object has a UIInput component; with no
        // selected object the result is false.
        if (UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
        {
            return true;
        }
        return false;
    }

    public static bool IsCommand
    {
        get
        {
            RuntimePlatform platform = Application.platform;
            // Command is recognized only on the Mac editor and player; elsewhere this is false
            // even if a Command key reports as down.
            return (platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.OSXPlayer) &&
                   (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand));
        }
    }

    public static bool IsCtrl
    {
        get
        {
            // Either the left or the right key counts; IsShift and IsAlt follow the same rule.
            return (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl));
        }
    }

    public static bool IsShift
    {
        get
        {
            return (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift));
        }
    }

    public static bool IsAlt
    {
        get
        {
            return (Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt));
        }
    }

    /// <summary>
    /// Maps an arrow key to a world-space unit axis for moving the selection, chosen from the
    /// current viewport camera's orientation. Any other key, E and Q included, returns
    /// Vector3.zero. Every non-zero result is an exact world axis constant, possibly negated.
    /// </summary>
    public static Vector3 getRelativeAxisForTranslation(KeyCode keycode)
    {
        Transform cameraTransform = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
        Vector3 axis = Vector3.zero;
        switch (keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                // Dot of the camera's forward with world up; its magnitude says how steeply the
                // camera looks up or down.
                float downDotFront = Vector3.Dot(cameraTransform.forward, Vector3.up);
                float leftDotSight = Vector3.Dot(cameraTransform.forward, Vector3.left);
                // Forward's share along world Z; together with leftDotSight along world -X, these
                // choose the horizontal axis the camera faces most.
                float backDotSight = Vector3.Dot(cameraTransform.forward, Vector3.forward);
                // Default for UpArrow with a near-level camera; DownArrow flips it below.
                axis = Vector3.down;
                // When the view is steep, at more than 0.3 either way, Up and Down move along the
                // floor instead of vertically. With forward (0,-0.8,0.6), downDotFront is -0.8,
                // backDotSight 0.6 and leftDotSight 0, so UpArrow gives Vector3.forward and
                // DownArrow gives Vector3.back.
                if (Math.Abs(downDotFront) > 0.3f) // 내가 아래에서 위쪽을 본다면,
                {
                    // Ties go to the X branch, because the comparison is strict.
                    if (Math.Abs(backDotSight) > Math.Abs(leftDotSight))
                    {
                        if (backDotSight < 0)
                        {
                            axis = Vector3.back;
                        }
                        else
                        {
                            axis = Vector3.forward;
                        }
                    }
                    else
                    {
                        // With forward (0.7,-0.7,0), leftDotSight is -0.7 and backDotSight 0, so
                        // UpArrow gives Vector3.right.
                        if (leftDotSight < 0)
                        {
                            axis = Vector3.right;
                        }
                        else
                        {
                            axis = Vector3.left;
                        }
                    }
                }
                else
                {
                    // Applies only to the near-level case: an inverted orbit flips the vertical
                    // axis, so UpArrow gives up instead of down.
                    if ( ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.m_isInverted )
                    {
                        axis *= -1;
                    }
                }
                // DownArrow is always the negation of what UpArrow would produce for the same
                // camera.
                if (keycode == KeyCode.DownArrow)
                {
                    axis *= -1;
                }
                break;

            // Left and Right use the camera's left vector (right negated) and pick whichever of
            // world left or forward it is closer to, sign included. With camera right (1,0,0),
            // camera-left is (-1,0,0), its dot with left is 1 and with forward 0, so LeftArrow
            // gives Vector3.left and RightArrow Vector3.right.
            case KeyCode.LeftArrow:
            case KeyCode.RightArrow:
                float cameraRightDotBrickLeft = Vector3.Dot(cameraTransform.right * -1, Vector3.left);
                float cameraRightDotBrickForward = Vector3.Dot(cameraTransform.right * -1, Vector3.forward);
                // Equal magnitudes fall to the X branch.
                if (Math.Abs(cameraRightDotBrickForward) > Math.Abs(cameraRightDotBrickLeft))
                {
                    if (cameraRightDotBrickForward < 0)
                    {
                        axis = Vector3.back;
                    }
                    else
                    {
                        axis = Vector3.forward;
                    }
                }
                else
                {
                    if (cameraRightDotBrickLeft < 0)
                    {
                        axis = Vector3.right;
                    }
                    else
                    {
                        axis = Vector3.left;
                    }
                }

                if (keycode == KeyCode.RightArrow)
                {
                    axis *= -1;
                }
                break;
            // E and Q are listed but leave the axis at zero, the same result as an unlisted key.
            case KeyCode.E: //T,R은 제스쳐를 할 때,비활성화가 필요해서 E,Q로 방향을 바꿈.
                break;
            case KeyCode.Q:
                break;
        }
        return axis;
    }

    /// <summary>
    /// Maps a key to a world rotation axis relative to the viewing camera. Up/Down and Q/E snap the
    /// camera's right vector to the best of four horizontal directions; Left/Right snap its up
    /// vector to world up or down. Other keys return Vector3.zero.
    /// </summary>
    public static Vector3 getRelativeAxisForRotation(KeyCode keycode)
    {
        Transform cameraTransform = null;
        // When Ins_StepEditor.Current is set, the camera comes from
        // Ins_StepEditor_Viewport.Current instead of the current viewport.
        if (Ins_StepEditor.Current == null)
        {
            cameraTransform = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
        }
        else
        {
            cameraTransform = Ins_StepEditor_Viewport.Current.ViewportCameraRig.RaycastCamera.transform;
        }
        switch (keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                Vector3 axis = Vector3.left;
                // Starts with world right as the best match (axis left); a later candidate
                // replaces it only on a strictly larger dot, so ties keep the earlier one.
                float maxDot = Vector3.Dot(cameraTransform.right, Vector3.right);
                // dot is declared in this switch section and reused by the Q/E and Left/Right
                // sections. A switch block is one scope, so this section must stay ahead of the
                // others unless the declaration is moved.
                float dot = Vector3.Dot(cameraTransform.right, Vector3.back);
                if (dot > maxDot)
                {
                    maxDot = dot;
                    axis = Vector3.forward;
                }
                dot = Vector3.Dot(cameraTransform.right, Vector3.left);
                if (dot > maxDot)
                {
                    maxDot = dot;
                    axis = Vector3.right;
                }
                dot = Vector3.Dot(cameraTransform.right, Vector3.forward);
                if (dot > maxDot)
                {
                    maxDot = dot;
                    axis = Vector3.back;
                }
                // With camera right (1,0,0), world right is the best match and axis stays
                // Vector3.left, so UpArrow returns Vector3.right and DownArrow Vector3.left.
                return axis * (keycode == KeyCode.UpArrow ? -1 : 1);
            case KeyCode.Q:
            case KeyCode.E:
                // Same snapping of camera right, but each match maps to a different axis:
                // right→forward, back→right, left→back, forward→left, and Q negates. With camera
                // right (1,0,0), E returns forward and Q back.
                float maxDot2 = Vector3.Dot(cameraTransform.right, Vector3.right);
                Vector3 axis2 = Vector3.forward;
                dot = Vector3.Dot(cameraTransform.right, Vector3.back);
                if (dot > maxDot2)
                {
                    maxDot2 = dot;
                    axis2 = Vector3.right;
                }
                dot = Vector3.Dot(cameraTransform.right, Vector3.left);
                if (dot > maxDot2)
                {
                    maxDot2 = dot;
                    axis2 = Vector3.back;
                }
                dot = Vector3.Dot(cameraTransform.right, Vector3.forward);
                if (dot > maxDot2)
                {
                    maxDot2 = dot;
                    axis2 = Vector3.left;
                }
                return axis2 * (keycode == KeyCode.Q ? -1 : 1);
            case KeyCode.RightArrow:
            case KeyCode.LeftArrow:
                Vector3 axis3 = Vector3.down;
                // Picks world down or up, whichever camera up is closer to, and LeftArrow negates.
                // A level camera (up (0,1,0)) gives up, so RightArrow returns up and LeftArrow
                // down.
                float maxDot3 = Vector3.Dot(cameraTransform.up, Vector3.down);
                dot = Vector3.Dot(cameraTransform.up, Vector3.up);
                if (dot > maxDot3)
                {
                    maxDot3 = dot;
                    axis3 = Vector3.up;
                }
                return axis3 * (keycode == KeyCode.LeftArrow ? -1 : 1);
            default:
                return Vector3.zero;
        }
    }

    /// <summary>
    /// With nothing selected and a current viewport, arrows pan by a fixed 30 in the reversed
    /// direction: LeftArrow passes Vector2.right * 30, that is (30,0), and so on. Non-arrow keys,
    /// or no current viewport, do nothing.
    /// </summary>
    void HandleViewportPanning(KeyCode keyCode)
    {
        if (_selectionManager.SelectingCount == 0 && ViewportsManager.Instance.CurrentViewport != null)
        {
            switch (keyCode)
            {
                case KeyCode.LeftArrow:
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.right * 30f);
                    break;
                case KeyCode.RightArrow:
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.left * 30f);
                    break;
                case KeyCode.UpArrow:
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.down * 30f);
                    break;
                case KeyCode.DownArrow:
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.up * 30f);
                    break;
                default:
                    return;
            }
        }
    }

    /// <summary>
    /// Text-box handling for non-Mac platforms: only New, Save, SaveAs and Open run while typing,
    /// plus ExpandOrCollapse when it comes from the Tab key.
    /// </summary>
    void handleKey_inTextBox_Window(KeyCode keycode)
    {
        KeyboardShortcutItemT key = GetShortcutItem(keycode);
        // In tutorial mode nothing runs here; HandleUnSupportedShortcut removes this manager's
        // OnKey from UICamera.onKey instead.
        if (IsTutorialModeOn)
        {
            HandleUnSupportedShortcut(keycode);
            return;
        }

        switch (key)
        {
            case KeyboardShortcutItemT.New:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleNew();
                break;
            case KeyboardShortcutItemT.Save:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSaveModel();
                break;
            case KeyboardShortcutItemT.SaveAs:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSaveAsModel();
                break;
            case KeyboardShortcutItemT.Open:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleOpen();
                break;
            case KeyboardShortcutItemT.ExpandOrCollapse:
                // ExpandOrCollapse passes on only from the Tab key itself, even when it is bound
                // to another key.
                if (keycode == KeyCode.Tab)
                {
                    HandleKey(keycode);
                }
                break;
        }
    }

    /// <summary>
    /// True when the current key plus modifiers maps to an item. Because an unmapped lookup returns
    /// 0, an item whose enum value is 0 would be reported as missing.
    /// </summary>
    public bool TryGetShortcutItem(KeyCode keyCode, out KeyboardShortcutItemT shortcut)
    {
        shortcut = GetShortcutItem(keyCode);

        return shortcut != 0;
    }

    public KeyboardShortcutItemT GetShortcutItem(KeyCode keycode)
    {
        // Modifier state is sampled now through Input.GetKey, so the result depends on the keys
        // held when this runs, not when the event was queued.
        bool isCmdKeyDown = IsCommand;
        bool isShiftKeyDown = IsShift;
        bool isAltKeyDown = IsAlt;
        bool isCtrlKeyDown = IsCtrl;
        // Builds the lookup string from the key and modifier flags; it has to match the lowercased
        // format of the stored keys for the lookup to hit.
        string addtional = _keyboardShortcutsMapService.GetShortcutString(keycode, isCmdKeyDown, isShiftKeyDown, isAltKeyDown, isCtrlKeyDown);

        // A missing string gives default(KeyboardShortcutItemT), which is 0 and which callers
        // treat as no shortcut.
        return m_keyStringToShortcutItemDic.GetValueOrDefault(addtional);
    }

    /// <summary>
    /// Resolves the key to an item and runs its action; items with no case in the switch do
    /// nothing.
    /// </summary>
    public void HandleKey(KeyCode keycode)
    {
        KeyboardShortcutItemT item = GetShortcutItem(keycode);
        if (item == 0)
        {
            return;
        }

        // On the Mac player, though not in the Mac editor, items that IsHandledBySystemMenubar
        // reports are left to the system menu bar and not run here.
        if (Application.platform == RuntimePlatform.OSXPlayer && item.IsHandledBySystemMenubar())
        {
            return;
        }

        switch (item)
        {
            // ForceReleaseBrick is bound to Space in both default sets and acts only while a brick
            // is being dragged.
            case KeyboardShortcutItemT.ForceReleaseBrick:
                HandleForceReleaseBrick();
                break;
            case KeyboardShortcutItemT.Escape:
                HandleEscape();
                break;
            case KeyboardShortcutItemT.SelectAllParts:
                HandleSelectAllParts();
                break;
            // Move items are passed on as arrow KeyCodes, because HandleMove derives its
            // camera-relative axis from those codes.
            case KeyboardShortcutItemT.MoveRight:
                HandleMove(KeyCode.LeftArrow);
                break;
            case KeyboardShortcutItemT.MoveLeft:
                HandleMove(KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.MoveBack:
                HandleMove(KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.MoveForward:
                HandleMove(KeyCode.DownArrow);
                break;
            // Rotations pass a degree and an arrow code; getRelativeAxisForRotation turns the code
            // into a camera-relative axis.
            case KeyboardShortcutItemT.Rotate90CW:
                HandleRotateSelectingBricks(90, KeyCode.LeftArrow);
                break;
            case KeyboardShortcutItemT.Rotate90CCW:
                HandleRotateSelectingBricks(90, KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.Rotate90XForward:
                HandleRotateSelectingBricks(90, KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.Rotate90XBackward:
                HandleRotateSelectingBricks(90, KeyCode.DownArrow);
                break;
            case KeyboardShortcutItemT.Rotate45CW:
                HandleRotateSelectingBricks(45, KeyCode.LeftArrow);
                break;
            case KeyboardShortcutItemT.Rotate45CCW:
                HandleRotateSelectingBricks(45, KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.Rotate45XForward:
                HandleRotateSelectingBricks(45, KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.Rotate45XBackward:
                HandleRotateSelectingBricks(45, KeyCode.DownArrow);
                break;
            // MoveAnyDirection_WASD opens the rotation palette, and MoveAnyDirection the
            // translation palette.
            case KeyboardShortcutItemT.MoveAnyDirection_WASD:
                HandleShowActionPalette_Rotation();
                break;
            case KeyboardShortcutItemT.MoveAnyDirection:
                HandleShowActionPalette_Translation();
                break;
            case KeyboardShortcutItemT.EditSubmodelOrAssemblyOrFlexiblePart:
                // With several bricks selected, only the first one is edited.
                if ( _selectionManager.SelectingCount > 0 )
                {
                    BLStudioWrapper.Instance.EditAssemblyBrick(_selectionManager.SelectingList[0]);
                }
                break;
            // All six align items share one handler, which works out the direction from the item.
            case KeyboardShortcutItemT.AlignToLeft:
            case KeyboardShortcutItemT.AlignToRight:
            case KeyboardShortcutItemT.AlignToTop:
            case KeyboardShortcutItemT.AlignToBottom:
            case KeyboardShortcutItemT.AlignToNear:
            case KeyboardShortcutItemT.AlignToFar:
            HandleAlignSelectingBricks(item);
            break;
            case KeyboardShortcutItemT.Split:
                HandleSplit();
                break;
            case KeyboardShortcutItemT.Merge:
                HandleMerge();
                break;
            case KeyboardShortcutItemT.LockOrUnlockFlexiblePartControlPoint:
                _flexibleBrickManager.LockOrUnlockFlexiblePartControlPoints();
                break;
            case KeyboardShortcutItemT.UnlockAllFlexiblePartControlPoints:
                _flexibleBrickManager.UnlockAllFlexiblePartControlPoints();
                break;
            case KeyboardShortcutItemT.ExpandOrCollapse:
                // ExpandOrCollapse also reaches here from Tab while a text box has focus, through
                // both text-box handlers.
                if (BuildingPalettePanel.Current != null) BuildingPalettePanel.Current.ExpandOrCollapse();
                break;
            case KeyboardShortcutItemT.New:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleNew();
                break;
            case KeyboardShortcutItemT.Open:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleOpen();
                break;
            case KeyboardShortcutItemT.Undo:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleUndo();
                break;
            case KeyboardShortcutItemT.Redo:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleRedo();
                break;
            case KeyboardShortcutItemT.Cut:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleCut();
                break;
            case KeyboardShortcutItemT.Copy:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleCopy();
                break;
            case KeyboardShortcutItemT.CloseTab:
                // Needs at least one open tab and a Tabbar; the current file's tab is looked up in
                // OpenedTabMap and closed with false.
                if (TabbarManager.Instance.tabbedLDrawFileList.Count != 0 && Tabbar.Current != null)
                {
                    Tabbar.Current.OpenedTabMap[TabbarManager.Instance.currentOpeningLDrawFile].close(false);
                }
                break;
            case KeyboardShortcutItemT.Save:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSaveModel();
                break;
            case KeyboardShortcutItemT.SaveAs:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSaveAsModel();
                break;
            case KeyboardShortcutItemT.Exit:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExit();
                break;
            case KeyboardShortcutItemT.ImportLDrawModel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleImportModel();
                break;
            case KeyboardShortcutItemT.ImportLEGOSet:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleImportLEGOSet();
                break;
            case KeyboardShortcutItemT.Import3DModel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleImport3DModel();
                break;
            case KeyboardShortcutItemT.ImportMosaic:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleImportMosaic();
                break;
            case KeyboardShortcutItemT.ExportAsMosaic:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExportAsMosaic();
                break;
            case KeyboardShortcutItemT.ExportAsLDrawModel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExportAsLDraw();
                break;
            case KeyboardShortcutItemT.ExportAsLxfModel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExportAsLxf();
                break;
            case KeyboardShortcutItemT.ExportAsCollada:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExportAsCollada();
                break;
            case KeyboardShortcutItemT.ExportToSketchFab:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExportToSketchFab();
                break;
            case KeyboardShortcutItemT.ExportAsPovRay:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExportAsPovRay();
                break;
            case KeyboardShortcutItemT.ExportAsCSV:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExportAsCSV();
                break;
            case KeyboardShortcutItemT.ExportAsWantedListXML:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleExportAsWantedListXML();
                break;
            // Puts keyboard focus in the search box; while it has focus, later keys take OnKey's
            // text-box path.
            case KeyboardShortcutItemT.Find:
                SearchBox.Current.setFocus(true);
                break;
            case KeyboardShortcutItemT.Delete:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleDelete();
                break;
            case KeyboardShortcutItemT.Delete_Alternative:
                // Re-enters OnKey as a Delete press with the modifiers currently held, so the view
                // stack and Delete's own binding decide what happens.
                OnKey(null, KeyCode.Delete);
                break;
            case KeyboardShortcutItemT.Paste:
                if (MenuHandler.Current != null) MenuHandler.Current.HandlePaste();
                break;
            case KeyboardShortcutItemT.MirroredPaste:
                CopyNPasteManager.Instance.mirroredPaste();
                break;
            case KeyboardShortcutItemT.AddStep:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleAddStep();
                break;
            case KeyboardShortcutItemT.CreateIntoSubmodel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleCreateIntoSubmodel();
                break;
            case KeyboardShortcutItemT.StepInto_EditSubmodel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleEditSubmodelOrAssemblyOrFlexiblePart();
                break;
            case KeyboardShortcutItemT.ReleaseSubmodel:
                // ReleaseSubmodel and ReleaseAll share one handler and differ only in the boolean
                // argument: false here, true for ReleaseAll.
                if (MenuHandler.Current != null) MenuHandler.Current.HandleReleaseSubmodel(null, false);
                break;
            case KeyboardShortcutItemT.ReleaseAll:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleReleaseSubmodel(null, true);
                break;
            case KeyboardShortcutItemT.ViewSubmodel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleViewSubmodel();
                break;
            case KeyboardShortcutItemT.ReturnToMainModel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleReturnToMainModel();
                break;
            case KeyboardShortcutItemT.ReturnToUpperModel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleReturnToUpperModel();
                break;
            case KeyboardShortcutItemT.HideOrShow:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleHideOrShow();
                break;
            case KeyboardShortcutItemT.ShowAll:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleShowAll();
                break;
            case KeyboardShortcutItemT.ShowOnlySelectedBricks:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleShowOnlySelectedBricks();
                break;
            case KeyboardShortcutItemT.ModelInfo:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleModelInfo();
                break;
            case KeyboardShortcutItemT.ZoomIn:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleZoomIn();
                break;
            case KeyboardShortcutItemT.ZoomOut:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleZoomOut();
                break;
            case KeyboardShortcutItemT.ZoomToFitModel:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleZoomToFit();
                break;
            case KeyboardShortcutItemT.SetViewportOrigin:
                // Needs the pointer over a viewport; the origin is set at that viewport's last hit
                // position.
                if (MenuHandler.Current != null && ViewportsManager.Instance.IsHoverViewport)
                {
                    MenuHandler.Current.HandleSetAsOrigin(
                        ViewportsManager.Instance.HoverViewport.ViewportCameraRig.OrbitControl,
                        ViewportsManager.Instance.HoverViewport.ViewportBrickControl.LastHittedPos);
                }
                break;
            case KeyboardShortcutItemT.SetViewportOriginAsSelection:
                if (MenuHandler.Current != null)
                {
                    // Selected bricks take priority over other selectables. The brick center is
                    // converted to world space through the parent submodel matrix, while the
                    // selectables' center is passed as is; both cases then zoom to fit.
                    if (_selectionManager.SelectingCount > 0)
                    {
                        MenuHandler.Current.HandleSetAsOrigin(
                            ViewportsManager.Instance.HoverViewport.ViewportCameraRig.OrbitControl,
                            SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(_selectionManager.CenterOfSelectingList));
                        MenuHandler.Current.HandleZoomToFit(null, true);
                    }
                    else if (_selectionManager.SelectingListSelectables.Count > 0)
                    {
                        MenuHandler.Current.HandleSetAsOrigin(
                            ViewportsManager.Instance.HoverViewport.ViewportCameraRig.OrbitControl,
                            _selectionManager.CenterOfSelectingListSelectables);
                        MenuHandler.Current.HandleZoomToFit(null, true);
                    }
                }
                break;
            case KeyboardShortcutItemT.EnterFullscreen:
                if (MenuHandler.Current != null) {
                    // Toggles the screen mode: enters full screen when windowed and exits it
                    // otherwise.
                    if ( !Screen.fullScreen ) {
                        MenuHandler.Current.HandleEnterFullScreen();
                    } else {
                        MenuHandler.Current.HandleExitFullScreen();
                    }
                }
                break;
            case KeyboardShortcutItemT.ShowOrHideRecentBrickPanel:
                // Passes the current hidden state and leaves it to HandleSetRecentWidget to decide
                // what changes.
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSetRecentWidget( _recentWidgetPreferences.IsHidden.Value );
                break;
            case KeyboardShortcutItemT.ShowOrHideSidePanelPanels:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleShowHideSidePanelPanels( _preferences.LayoutInfo.IsRightPanelMinimized );
                break;
            case KeyboardShortcutItemT.ShowOrHideBuildingPanelPanel:
                if ( MenuHandler.Current != null )
                {
                    // Hides all panels unless both the building palette and the right panel are
                    // already minimized; only that state shows them again. With the palette
                    // minimized but the right panel open, the press hides all.
                    if ( !(_preferences.LayoutInfo.IsBuildingPalettePanelMinimized && _preferences.LayoutInfo.IsRightPanelMinimized) )
                        MenuHandler.Current.HandleHideAllPanels();
                    else
                        MenuHandler.Current.HandleShowAllPanels();
                }
                break;
            case KeyboardShortcutItemT.ShowOrHideGrid:
                if ( MenuHandler.Current != null )
                {
                    // Hides the ground while it is shown and shows it while it is hidden.
                    if ( !_basePlatePreferences.IsHidden.Value )
                        MenuHandler.Current.HandleHideGround();
                    else
                        MenuHandler.Current.HandleShowGround();
                }
                break;
            case KeyboardShortcutItemT.TogglePerspective:
                if (MenuHandler.Current != null) MenuHandler.Current.HandlePerspective();
                break;
            case KeyboardShortcutItemT.SetCameraOrientationOfFront:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSetCameraOrientation("Front");
                break;
            case KeyboardShortcutItemT.SetCameraOrientationOfBack:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSetCameraOrientation("Back");
                break;
            case KeyboardShortcutItemT.SetCameraOrientationOfLeft:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSetCameraOrientation("Left");
                break;
            case KeyboardShortcutItemT.SetCameraOrientationOfRight:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSetCameraOrientation("Right");
                break;
            case KeyboardShortcutItemT.SetCameraOrientationOfTop:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSetCameraOrientation("Top");
                break;
            case KeyboardShortcutItemT.SetCameraOrientationOfBottom:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSetCameraOrientation("Bottom");
                break;
            case KeyboardShortcutItemT.SetCameraOrientationOfOrthogonal:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleSetCameraOrientation("Orthogonal");
                break;
            case KeyboardShortcutItemT.LogInOrOut:
                if ( MenuHandler.Current != null )
                {
                    // Chooses log-out or log-in from the current token state.
                    if ( _bffAccessTokenService.IsLoggedIn )
                    {
                        MenuHandler.Current.HandleLogOut();
                    }
                    else
                    {
                        MenuHandler.Current.HandleLogIn();
                    }
                }
                
                break;
            case KeyboardShortcutItemT.UploadToMyBaseplate:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleUploadToMyBaseplate();
                break;
            case KeyboardShortcutItemT.GotoMyBaseplate:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleGotoMyBaseplate();
                break;
            case KeyboardShortcutItemT.BuildTogether:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleBuildTogether();
                break;
            case KeyboardShortcutItemT.AddToWantedList:
                // The UniTask is started with Forget, so the key handler does not wait for it and
                // its exceptions go to UniTask's unobserved-exception handling.
                if (MenuHandler.Current != null) MenuHandler.Current.HandleAddToWantedList().Forget();
                break;
            // Selection-tool items change only SelectionMode, while RotationToolChoice and the
            // cycle also force ToolMode to Select.
            case KeyboardShortcutItemT.SelectionToolSelect:
                _preferences.BLStudioConfig.SelectionMode = SelectionModeType.Default;
                break;
            case KeyboardShortcutItemT.SelectionToolColor:
                _preferences.BLStudioConfig.SelectionMode = SelectionModeType.Color;
                break;
            case KeyboardShortcutItemT.SelectionToolType:
                _preferences.BLStudioConfig.SelectionMode = SelectionModeType.Type;
                break;
            case KeyboardShortcutItemT.SelectionToolColorNType:
                _preferences.BLStudioConfig.SelectionMode = SelectionModeType.ColorNType;
                break;
            case KeyboardShortcutItemT.SelectionToolConnected:
                _preferences.BLStudioConfig.SelectionMode = SelectionModeType.Connected;
                break;
            case KeyboardShortcutItemT.SelectionToolCycle:
                HandleSeletionTool_Cycle();
                break;
            case KeyboardShortcutItemT.RotationToolChoice:
                _preferences.BLStudioConfig.SelectionMode = SelectionModeType.Rotate;
                _preferences.BLStudioConfig.ToolMode = ToolModeT.Select;
                break;
            case KeyboardShortcutItemT.InvertSelection:
                if (MenuHandler.Current != null) MenuHandler.Current.InvertSelection();
                break;
            case KeyboardShortcutItemT.MoveTool:
                // Tool switches are ignored while a brick is being dragged, so the drag keeps its
                // current tool.
                if ( !_selectionManager.IsOnDraggingBrick )
                    _preferences.BLStudioConfig.ToolMode = ToolModeT.Move;
                break;
            case KeyboardShortcutItemT.HingeTool:
                if ( !_selectionManager.IsOnDraggingBrick )
                    _preferences.BLStudioConfig.ToolMode = ToolModeT.Hinge;
                break;
            case KeyboardShortcutItemT.CloneTool:
                if ( !_selectionManager.IsOnDraggingBrick )
                    _preferences.BLStudioConfig.ToolMode = ToolModeT.Clone;
                break;
            case KeyboardShortcutItemT.HideTool:
                if ( !_selectionManager.IsOnDraggingBrick )
                    _preferences.BLStudioConfig.ToolMode = ToolModeT.Hide;
                break;
            case KeyboardShortcutItemT.ConnectTool:
                if ( !_selectionManager.IsOnDraggingBrick )
                    _preferences.BLStudioConfig.ToolMode = ToolModeT.ConnectTool;
                break;
            case KeyboardShortcutItemT.PaintBucket:
                if ( !_selectionManager.IsOnDraggingBrick )
                    _preferences.BLStudioConfig.ToolMode = ToolModeT.PaintBucket;
                break;
            case KeyboardShortcutItemT.EyeDropper:
                if ( !_selectionManager.IsOnDraggingBrick )
                    _preferences.BLStudioConfig.ToolMode = ToolModeT.EyeDropper;
                break;
            // Toggle items flip the stored preference value directly.
            case KeyboardShortcutItemT.ToggleCollisionCheck:
                _preferences.BLStudioConfig.UseCollisionCheck = !_preferences.BLStudioConfig.UseCollisionCheck;
                break;
            case KeyboardShortcutItemT.ToggleSnapin:
                _preferences.BLStudioConfig.UseSnapIn = !_preferences.BLStudioConfig.UseSnapIn;
                break;
            // Grid items set fixed GridType values, and HandleMove reads its step sizes from
            // whichever type is set.
            case KeyboardShortcutItemT.ToggleGridToType1:
                _preferences.BLStudioConfig.GridType = GridType.LDU_20;
                break;
            case KeyboardShortcutItemT.ToggleGridToType2:
                _preferences.BLStudioConfig.GridType = GridType.LDU_10;
                break;
            case KeyboardShortcutItemT.ToggleGridToType3:
                _preferences.BLStudioConfig.GridType = GridType.LDU_Micro10;
                break;
            case KeyboardShortcutItemT.ToggleGridToMicro:
                _preferences.BLStudioConfig.GridType = GridType.LDU_Micro40;
                break;
            // Snaps the selected bricks with both flags passed as true.
            case KeyboardShortcutItemT.SnapSelectingBricks:
                BLStudioWrapper.Instance.snapInSelectedBricks(true, true);
                break;
            case KeyboardShortcutItemT.SwitchBuildingPaletteMode:
                BuildingPalettePanel.Current.SwitchBuildingPaletteMode();
                break;
            case KeyboardShortcutItemT.RulerTool:
                if ( !_selectionManager.IsOnDraggingBrick )
                    _preferences.BLStudioConfig.ToolMode = ToolModeT.Ruler;
                break;
            case KeyboardShortcutItemT.Render:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleRenderImage_Eyesight();
                break;
            case KeyboardShortcutItemT.AddToRenderQueue:
                RenderImageWindow.AddToQueue();
                break;
            case KeyboardShortcutItemT.InstMaker:
                if (MenuHandler.Current != null) MenuHandler.Current.HandleInstMaker();
                break;
            case KeyboardShortcutItemT.Preferences:
                if (MenuHandler.Current != null) MenuHandler.Current.HandlePreferences();
                break;
            // Moves the current step by -1 or +1 when a step list exists.
            case KeyboardShortcutItemT.GotoPreviousStep:
                if (StepList.current != null) StepList.current.MoveCurrentStep(-1);
                break;
            case KeyboardShortcutItemT.GotoNextStep:
                if (StepList.current != null) StepList.current.MoveCurrentStep(1);
                break;
            case KeyboardShortcutItemT.OpenColorPalette:
                // The color palette opens only while the right panel is not minimized.
                if (CP_CurrentColor.Current != null && _preferences.LayoutInfo.IsRightPanelMinimized == false)
                    CP_CurrentColor.Current.OnClickCurrentColor();
                break;
            case KeyboardShortcutItemT.ColorPickerForBuildingPalette:
                // Opens the building-palette color tile only when no color finder is open and the
                // palette panel is not minimized.
                if (ColorFinderForBuildingPalette.Current == null &&
                    ColorTileForBuildingPalette.Current != null &&
                    _preferences.LayoutInfo.IsBuildingPalettePanelMinimized == false)
                    ColorTileForBuildingPalette.Current.OnClick();
                break;

            // FavoriteSlot1 to FavoriteSlot9 read saved favorite colors at their offset from
            // FavoriteSlot1, which needs these enum values to be consecutive.
            case KeyboardShortcutItemT.FavoriteSlot1:
            case KeyboardShortcutItemT.FavoriteSlot2:
            case KeyboardShortcutItemT.FavoriteSlot3:
            case KeyboardShortcutItemT.FavoriteSlot4:
            case KeyboardShortcutItemT.FavoriteSlot5:
            case KeyboardShortcutItemT.FavoriteSlot6:
            case KeyboardShortcutItemT.FavoriteSlot7:
            case KeyboardShortcutItemT.FavoriteSlot8:
            case KeyboardShortcutItemT.FavoriteSlot9:
                // FavoriteSlot3 gives index 2; with only two favorites saved, the press does
                // nothing.
                int favoriteIndex = item - KeyboardShortcutItemT.FavoriteSlot1;
                if ( _preferences.ColorPalette.MyFavoriteColors.Count > favoriteIndex )
                {
                    int favoriteCode = _preferences.ColorPalette.MyFavoriteColors[favoriteIndex];
                    // With a color finder and tile present on an unminimized building palette, the
                    // color goes to that tile; otherwise it becomes the selected color.
                    if ( ColorFinderForBuildingPalette.Current != null &&
                        ColorTileForBuildingPalette.Current != null &&
                        _preferences.LayoutInfo.IsBuildingPalettePanelMinimized == false )
                        ColorTileForBuildingPalette.Current.HandleColorSelected( favoriteCode );
                    else
                        _selectedColorService.SelectColor( favoriteCode );
                }
                break;

            // Favorite1 to Favorite9 take colors from the loaded model's current colors instead of
            // saved favorites, with the same tile-or-selected-color routing.
            case KeyboardShortcutItemT.Favorite1:
            case KeyboardShortcutItemT.Favorite2:
            case KeyboardShortcutItemT.Favorite3:
            case KeyboardShortcutItemT.Favorite4:
            case KeyboardShortcutItemT.Favorite5:
            case KeyboardShortcutItemT.Favorite6:
            case KeyboardShortcutItemT.Favorite7:
            case KeyboardShortcutItemT.Favorite8:
            case KeyboardShortcutItemT.Favorite9:
                int loadedColorIndex = item - KeyboardShortcutItemT.Favorite1;
                // An out-of-range index returns from HandleKey; nothing follows the switch, so
                // this acts as a break.
                if ( _loadedModelColorService.CurrentColors.Count <= loadedColorIndex )
                    return;
                int loadedColorCode = _loadedModelColorService.CurrentColors[loadedColorIndex];
                if ( ColorFinderForBuildingPalette.Current != null &&
                    ColorTileForBuildingPalette.Current != null &&
                    _preferences.LayoutInfo.IsBuildingPalettePanelMinimized == false )
                    ColorTileForBuildingPalette.Current.HandleColorSelected( loadedColorCode );
                else
                    _selectedColorService.SelectColor( loadedColorCode );
                break;
            
            // Favorite10 to Favorite18 take saved favorites indexed from Favorite10 (Favorite12
            // gives index 2) and apply only to the building-palette tile; when the palette is
            // minimized or no tile exists, nothing happens.
            case KeyboardShortcutItemT.Favorite10:
            case KeyboardShortcutItemT.Favorite11:
            case KeyboardShortcutItemT.Favorite12:
            case KeyboardShortcutItemT.Favorite13:
            case KeyboardShortcutItemT.Favorite14:
            case KeyboardShortcutItemT.Favorite15:
            case KeyboardShortcutItemT.Favorite16:
            case KeyboardShortcutItemT.Favorite17:
            case KeyboardShortcutItemT.Favorite18:
                int colorIndex = item - KeyboardShortcutItemT.Favorite10;
                if (_preferences.ColorPalette.MyFavoriteColors.Count <= colorIndex)
                    return;
                int colorCode = _preferences.ColorPalette.MyFavoriteColors[colorIndex];
                if (ColorTileForBuildingPalette.Current != null &&
                    _preferences.LayoutInfo.IsBuildingPalettePanelMinimized == false)
                    ColorTileForBuildingPalette.Current.HandleColorSelected(colorCode);
                break;

            // Favorite19 to Favorite27 use the loaded model's colors indexed from Favorite19
            // (Favorite21 gives index 2), and again apply only through the palette tile.
            case KeyboardShortcutItemT.Favorite19:
            case KeyboardShortcutItemT.Favorite20:
            case KeyboardShortcutItemT.Favorite21:
            case KeyboardShortcutItemT.Favorite22:
            case KeyboardShortcutItemT.Favorite23:
            case KeyboardShortcutItemT.Favorite24:
            case KeyboardShortcutItemT.Favorite25:
            case KeyboardShortcutItemT.Favorite26:
            case KeyboardShortcutItemT.Favorite27:
                var customColorIndex = item - KeyboardShortcutItemT.Favorite19;
                if (_loadedModelColorService.CurrentColors.Count <= customColorIndex)
                    return;
                int customColorCode = _loadedModelColorService.CurrentColors[customColorIndex];
                if (ColorTileForBuildingPalette.Current != null && 
                    _preferences.LayoutInfo.IsBuildingPalettePanelMinimized == false)
                    ColorTileForBuildingPalette.Current.HandleColorSelected(customColorCode);
                break;

            case KeyboardShortcutItemT.ToggleShowByStep:
                _preferences.BLStudioConfig.IsShowByStep = !_preferences.BLStudioConfig.IsShowByStep;
                break;
            case KeyboardShortcutItemT.SearchWarningParts:
                // Skips the search when the step-list box already holds this query, so repeated
                // presses do not run it again.
                if (StepList_SearchBox.SearchKeyword == "=warning()")
                    return;

                if (StepList_SearchBox.Current != null)
                    StepList_SearchBox.Current.Search("=warning()");
                break;
            case KeyboardShortcutItemT.SearchOutOfSelectedColors:
                if (StepList_SearchBox.SearchKeyword == "=!CurrentBuildingPalette()")
                    return;

                if (StepList_SearchBox.Current != null)
                    StepList_SearchBox.Current.Search("=!CurrentBuildingPalette()");
                break;
            case KeyboardShortcutItemT.ExpandAllBuckets:
                MenuHandler.Current.HandleExpandOrCollapseAllBuckets(true);
                break;
            case KeyboardShortcutItemT.CollapseAllBuckets:
                MenuHandler.Current.HandleExpandOrCollapseAllBuckets(false);
                break;
            // Flips the static BrickTexture.ShowPartId flag.
            case KeyboardShortcutItemT.ToggleBrickId:
                BrickTexture.ShowPartId = !BrickTexture.ShowPartId;
                break;
            case KeyboardShortcutItemT.TestStabilityFromYminus:
                MenuHandler.Current.HandleStabilityTest(0);
                break;
            // Reloads render rotation info with the second argument true, then redraws the
            // gallery.
            case KeyboardShortcutItemT.DeleteRenderingDataAndReload:
                PartIdInfoManager.Instance.loadRenderRotationInfo(null, true);
                GalleryPanel.current.ReDraw();
                break;
            // Works as a toggle: with exactly one flexible brick selected and none active, it
            // activates that brick; otherwise, if one is active, it deactivates it. Any other
            // state does nothing.
            case KeyboardShortcutItemT.FlexibleBrickTool:
                if ( _selectionManager.SelectingCount == 1
                    && _selectionManager.SelectingList[0].Model.IsFlexibleBrick
                    && _flexibleBrickManager.ActiveFlexibleBrick == null )
                {
                    var selectingTarget = _selectionManager.SelectingList[0];
                    var isUIViewDragging = (DragDropBrick.draggingDragDropBrick != null);
                    // The selected brick counts as dragging if a UI drag-drop brick exists or if
                    // the viewport is dragging this very brick.
                    var isViewportDragging = (_selectionManager.DraggingBrick == selectingTarget);

                    // when dragging, block new brick creation.
                    if ( isUIViewDragging || isViewportDragging )
                        return;
                    // Open action palettes are destroyed before the switch, in both directions.
                    _actionPaletteService.DestroyAllActionPalettes();
                    BLStudioWrapper.Instance.ActivateFlexibleBrick(selectingTarget);
                }
                else if ( _flexibleBrickManager.ActiveFlexibleBrick != null )
                {
                    _actionPaletteService.DestroyAllActionPalettes();
                    _flexibleBrickManager.DeactivateFlexibleBrick();
                }
                break;
        }
    }


    /// <summary>
    /// Moves SelectionMode through the enum values 0 to 4 and returns to the Select tool. 4 wraps
    /// to 5 % 5 = 0, and a value above 4 also lands in that range, so 6 becomes 7 % 5 = 2.
    /// </summary>
    private void HandleSeletionTool_Cycle()
    {
        int selectionModeInt = (int)_preferences.BLStudioConfig.SelectionMode;
        selectionModeInt++;
        selectionModeInt %= 5;
        _preferences.BLStudioConfig.SelectionMode = (SelectionModeType)selectionModeInt;
        _preferences.BLStudioConfig.ToolMode = ToolModeT.Select;
    }

    /// <summary>
    /// Adds to the selection rather than replacing it. The scope is the edited assembly's
    /// sub-bricks, else the edited submodel's bricks, else every brick; assembly editing wins when
    /// both are set.
    /// </summary>
    private void HandleSelectAllParts()
    {
        if ( AssemblyManager.Instance.EditingPart != null )
        {
            _selectionManager.addToSelection( AssemblyManager.Instance.EditingPart.AllSubBricks );
        }
        else if ( SubModelEditingManager.Instance.EditingPart != null )
        {
            _selectionManager.addToSelection( SubModelEditingManager.Instance.AllSubBricks );
        }
        else
        {
            _selectionManager.addToSelection( BLStudio.Instance.getAllBricks() );
        }
    }

    /// <summary>
    /// Escape undoes one layer per press. A UI drag is cancelled first; then an expanded building
    /// palette collapses, or, if no listener marked the key handled, a flexible-mass drag is
    /// dropped, a brick drag is undone, or the ruler or selection is cleared.
    /// </summary>
    public void HandleEscape()
    {
        // The UI drag is cancelled whatever happens below.
        if ( DragDropBrick.draggingDragDropBrick != null )
        {
            DragDropBrick.draggingDragDropBrick.handleCancel();
        }

        // An expanded building palette absorbs the press, and nothing else is undone on it.
        if ( BuildingPalettePanel.Current.IsCollapsed == false )
        {
            BuildingPalettePanel.Current.collapse();
        }
        else if ( IsKeyHandled == false )
        {
            // A flexible-brick mass drag is dropped and the drag state cleared, without an undo.
            if (_flexibleBrickManager.DraggingMass != null)
            {
                _flexibleBrickManager.DraggingMass = null;
                _selectionManager.IsOnDraggingBrick = false;
                _selectionManager.DraggingBrick = null;
            }
            else if ( (_selectionManager.IsOnDraggingBrick)
                && _flexibleBrickManager.ActiveFlexibleBrick == null )
            {//If dragging. releasing drag and undo transforming first.
                // Reverts the most recent undo step, then returns to the Select tool and clears
                // the drag flag; this branch is taken only when no flexible brick is active.
                UndoRedoManager.Instance.Undo();
                _preferences.BLStudioConfig.ToolMode = ToolModeT.Select;
                _selectionManager.IsOnDraggingBrick = false;
            }
            else
            {
                // The ruler takes priority: with the ruler tool active, only the ruler is
                // destroyed and the selection is kept.
                if ( _preferences.BLStudioConfig.ToolMode == ToolModeT.Ruler )
                {//Destroy ruler if exists.
                    RulerTool.Destroy();
                }
                else if ( _selectionManager.SelectingCount != 0 )
                {//only deselect bricks.
                    _selectionManager.clearSelection();
                    //Deselect step list too.
                    if ( StepList.current != null )
                        StepList.current.clearSelctingStepList();
                }
                // Every path through this branch ends in the Select tool.
                _preferences.BLStudioConfig.ToolMode = ToolModeT.Select;
            }
        }
    }

    /// <summary>
    /// Ends a drag in progress where the brick is; with no brick being dragged it does nothing. A
    /// UI drag-drop brick is placed first, and the viewport drag is ended in both cases.
    /// </summary>
    public void HandleForceReleaseBrick(KeyCode keyCode = KeyCode.None)
    {
        if (_selectionManager.IsOnDraggingBrick == false)
        {
            return;
        }

        if ( DragDropBrick.draggingDragDropBrick != null )
        {
            DragDropBrick.draggingDragDropBrick.HandlePlaceBrick(null, true);
            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);
        }
        else
        {
            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);
        }
    }

    /// <summary>
    /// Open palettes are closed first, so even a press that then does nothing clears them.
    /// </summary>
    private void HandleShowActionPalette_Rotation()
    {
        _actionPaletteService.DestroyAllActionPalettes();

        if ( _selectionManager.SelectingCount == 0
            && _selectionManager.SelectingListSelectables.Count == 0
            && _selectionManager.SelectingSubBrick == null )
        {
            return;
        }

        LDrawPart inoutBrick;
        // While a flexible brick is active, the palette opens only when an end sub-part is
        // selected.
        if ( _flexibleBrickManager.ActiveFlexibleBrick != null
            && _flexibleBrickManager.IsEndSubPartSelected( out inoutBrick ) == false )
        {
            return;
        }

        _actionPaletteService.ActivateRotationTool();
    }

    /// <summary>
    /// Opens the translation palette without any selection check, unlike the rotation path.
    /// </summary>
    private void HandleShowActionPalette_Translation()
    {
        _actionPaletteService.ActivateMoveTool();
    }

    /// <summary>
    /// Rotates the selection by degree about a camera-relative axis through the pointed position.
    /// Bricks and other selectables turn together and are recorded in undo actions that last across
    /// presses; a selected flexible-brick end node turns alone under the flexible brick's undo
    /// handler, and other sub-bricks are ignored.
    /// </summary>
    private void HandleRotateSelectingBricks(float degree, KeyCode keyCode)
    {
        _actionPaletteService.DestroyAllActionPalettes();

        if (_selectionManager.SelectingCount == 0
            && _selectionManager.SelectingListSelectables.Count == 0
            && _selectionManager.SelectingSubBrick == null )
        {
            return;
        }
        if ( _selectionManager.SelectingSubBrick == null )
        {
            // Whole-selection rotation is blocked while a flexible brick is active; only its end
            // nodes turn, in the branch below.
            if ( _flexibleBrickManager.ActiveFlexibleBrick != null )
            {
                return;
            }
            // The undo action is created on the first press and reused after it, so consecutive
            // presses fold into one undo step until HandleSelectionStateChanged clears it. None is
            // created during a drag.
            if ( transformBricksAction == null
                && _selectionManager.IsOnDraggingBrick == false
                && _selectionManager.SelectingCount > 0 )
            {
                transformBricksAction = new TransformBricksAction(_selectionManager.SelectingList);
                UndoRedoManager.Instance.addAction(transformBricksAction);
            }

            if ( _transformSelectablesAction == null
                 && _selectionManager.IsOnDraggingBrick == false
                 && _selectionManager.SelectingListSelectables.Count > 0 )
            {
                // Snapshot of each selectable's current TRS matrix. It serves as both the before
                // and the after state; the after copy is refreshed by UpdateNewTransformsToCurrent
                // after each press.
                var selected  = new Dictionary<ISelectable, Matrix4x4>();
                foreach ( var selectable in _selectionManager.SelectingListSelectables )
                {
                    selected[selectable] = Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale);
                }
                // The after state is a separate dictionary, so refreshing it leaves the before
                // snapshot untouched.
                _transformSelectablesAction = new TransformSelectablesAction(selected, new Dictionary<ISelectable, Matrix4x4>(selected));
                UndoRedoManager.Instance.addAction(_transformSelectablesAction);
            }

            Vector3 axis = getRelativeAxisForRotation(keyCode);
            // One pivot serves both bricks and selectables.
            Vector3 pointedPos = _selectionManager.PointingPosInWorld;

            Matrix4x4 combinedParentsTFMat = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
            if (_selectionManager.SelectingCount > 0)
            {
                // The axis is moved into the submodel's local frame through the inverse parent
                // matrix; the pivot is passed as read from the selection manager.
                BLStudioWrapper.Instance.rotateBricks(_selectionManager.SelectingList, combinedParentsTFMat.inverse.MultiplyVector(axis),
                    degree, pointedPos, false, true);
            }

            if ( _selectionManager.SelectingListSelectables.Count > 0 )
            {
                // Selectables turn about the pivot mapped through the parent matrix. For 90° about
                // Vector3.up, a selectable at origin + (1,0,0) moves to origin + (0,0,-1), and its
                // rotation is premultiplied by the same quaternion.
                var origin = combinedParentsTFMat.MultiplyPoint3x4(pointedPos);
                Quaternion q = Quaternion.AngleAxis(degree, axis);
                foreach (var selectable in _selectionManager.SelectingListSelectables)
                {
                    Vector3 relativePoint = selectable.Position - origin;
                    relativePoint = q * relativePoint;
                    selectable.Position = origin + relativePoint;
                    selectable.Rotation = q * selectable.Rotation;
                }
            }

            // After the turn, the drag's start positions are reset to the dragged object's new
            // position, so a drag in progress continues from there.
            _selectionManager.updateDraggingTransform();
            if ( _selectionManager.DraggingBrick != null )
            {
                _selectionManager.StartBrickPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.
                    MultiplyPoint3x4( SelectionManager.Instance.DraggingBrick.Position );
                _selectionManager.StartHitPosInWorld = _selectionManager.StartBrickPosInWorld;
            }
            else if ( _selectionManager.DraggingSelectable != null )
            {
                _selectionManager.StartBrickPosInWorld = _selectionManager.DraggingSelectable.Position;
                _selectionManager.StartHitPosInWorld = _selectionManager.StartBrickPosInWorld;
            }

            // Writes the post-rotation transforms into the undo actions, so undo returns to the
            // state before the first press of the run.
            if ( transformBricksAction != null )
            {
                transformBricksAction.UpdateToTransform( _selectionManager.SelectingList );
            }

            _transformSelectablesAction?.UpdateNewTransformsToCurrent();
        }
        else if ( _flexibleBrickManager.IsEndNode(_selectionManager.SelectingSubBrick) )
        {
            // Flexible end-node path: a single sub-part turned about its mass position.
            var list = new List<LDrawPart> { _selectionManager.SelectingSubBrick };
            // The axis is converted through the inverse of the parent-submodel matrix times the
            // flexible brick's matrix, that is, into the flexible brick's own frame.
            var parentCombinedTFMat = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix *
                _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix).inverse;
            var pointedPos = _flexibleBrickManager.GetMass(_selectionManager.SelectingSubBrick).Pos;
            // BeginTransforming and EndTransforming bracket the rotation so the flexible undo
            // handler records it; they must stay paired around the call.
            _flexibleBrickManager.FlexibleBrickUndoHandler.BeginTransforming();
            BLStudioWrapper.Instance.rotateBricks(list, parentCombinedTFMat.MultiplyVector(getRelativeAxisForRotation(keyCode)),
                degree, pointedPos, false, true);
            _flexibleBrickManager.FlexibleBrickUndoHandler.EndTransforming();

            _selectionManager.updateDraggingTransform();
            if ( _selectionManager.DraggingBrick != null )
            {
                // The start position is recomputed in world space from the dragging mass, and the
                // hit position takes the current pointing position.
                _selectionManager.StartBrickPosInWorld = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix *
                    _flexibleBrickManager.ActiveFlexibleBrick.TransformMatrix)
                    .MultiplyPoint3x4( _flexibleBrickManager.DraggingMass.Pos );
                _selectionManager.StartHitPosInWorld = _selectionManager.PointingPosInWorld;
            }
        }
        // A UI drag in progress takes the dragging brick's rotated matrix as its repeat rotation.
        if ( DragDropBrick.draggingDragDropBrick != null && _selectionManager.DraggingBrick != null )
        {
            DragDropBrick.draggingDragDropBrick.RepeatRotationMatrix = _selectionManager.DraggingBrick.TransformMatrix;
        }
    }

    /// <summary>
    /// Moves the selection one grid step along a camera-relative axis, or pans the viewport when
    /// nothing is selected; it shares the lazily created undo actions with rotation.
    /// </summary>
    private void HandleMove(KeyCode keyCode)
    {
        if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
        {
            HandleViewportPanning(keyCode);
            return;
        }

        if ( transformBricksAction == null && _selectionManager.IsOnDraggingBrick == false
                && _selectionManager.SelectingCount > 0 )
        {
            transformBricksAction = new TransformBricksAction(_selectionManager.SelectingList);
            UndoRedoManager.Instance.addAction(transformBricksAction);
        }

        if (_transformSelectablesAction == null && _selectionManager.IsOnDraggingBrick == false
                && _selectionManager.SelectingListSelectables.Count > 0)
        {
            var selected  = new Dictionary<ISelectable, Matrix4x4>();
            foreach ( var selectable in _selectionManager.SelectingListSelectables )
            {
                selected[selectable] = Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale);
            }
            _transformSelectablesAction = new TransformSelectablesAction(selected, new Dictionary<ISelectable, Matrix4x4>(selected));
            UndoRedoManager.Instance.addAction(_transformSelectablesAction);
        }

        float gridScale;
        Vector3 axis = getRelativeAxisForTranslation(keyCode);
        // Vertical moves use the grid's Y unit and horizontal moves its XZ unit; the axis has
        // exactly one non-zero component, so axis.y decides.
        gridScale = axis.y != 0 ? _preferences.BLStudioConfig.GridType.UnitValueY() : _preferences.BLStudioConfig.GridType.UnitValueXZ();

        Vector3 movingVector = axis*gridScale;

        if ( _selectionManager.SelectingCount > 0 )
        {
            // Bricks move through the first selected brick: the target is its current position
            // plus the step converted into local space by the inverse parent matrix.
            BLStudioWrapper.Instance.translateSelectingBricks(_selectionManager.SelectingList[0],
                _selectionManager.SelectingList[0].Position +
                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(movingVector),
                false, true);
        }

        foreach (var selectable in _selectionManager.SelectingListSelectables)
        {
            // Selectables move in world space by the unconverted step, unlike bricks.
            selectable.Position += movingVector;
        }

        if ( transformBricksAction != null )
        {
            transformBricksAction.UpdateToTransform( _selectionManager.SelectingList );
        }
        _transformSelectablesAction?.UpdateNewTransformsToCurrent();
    }

    void HandleUnSupportedShortcut(KeyCode keycode)
    {
        // Removes this instance's OnKey from NGUI's UICamera.onKey.
        UICamera.onKey -= this.OnKey;
    }

    /// <summary>
    /// Undoes the subscriptions made in Start and clears current; it reaches _selectionManager and
    /// UndoRedoManager.Instance, so both must still exist when this object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        EventDelegate.Remove( _selectionManager.onChanged, this.HandleSelectionStateChanged );
        UndoRedoManager.Instance.onUndoRedo -= this.HandleSelectionStateChanged;
        current = null;
    }

    void Start()
    {
        // The map is built before the subscriptions and before current is assigned, so
        // KeyboardShortcutsUpdatedSignal fires while current is still null or holds an earlier
        // instance.
        initDictionary();
        // Selection changes and undo/redo both end the current keyboard-transform undo run.
        EventDelegate.Add( _selectionManager.onChanged, this.HandleSelectionStateChanged );
        UndoRedoManager.Instance.onUndoRedo += this.HandleSelectionStateChanged;
        current = this;
    }

    void OnGUI()
    {
        // 키입력을 OnGUI에서 수집합니다.
        // https://docs.unity3d.com/ScriptReference/MonoBehaviour.OnGUI.html
        // KeyCode.None: The key identifier is unknown

        // https://docs.unity3d.com/ScriptReference/Event-rawType.html
        // EventType.KeyDown is very low-level, and may trigger on things like Tab.
        if (Event.current.rawType == EventType.KeyDown)
        {
            // rawType is read rather than type, so the key-down still arrives after another GUI
            // handler has called Use() on it.
            PreprocessKeyDownEvent(Event.current);
        }
        else if (Event.current.rawType == EventType.MouseUp)
        {
            // Mouse-up events carry the extra-button clicks; other buttons are ignored in the
            // handler.
            HandleClickEvent(Event.current);
        }
    }

    void HandleClickEvent(Event ev)
    {
        // Button 3 raises WebMouseButton4Click and button 4 raises WebMouseButton5Click, sent only
        // to the view stack; whether a view handles them is not checked, and no other stage runs.
        if (ev.button == 3)
        {
            using (StudioKeyboardShortcutEvent e = StudioKeyboardShortcutEvent.GetPooled(KeyboardShortcutItemT.WebMouseButton4Click))
            {
                _viewStack.HandleCustomEvent(e);
            }
        }
        else if (ev.button == 4)
        {
            using (StudioKeyboardShortcutEvent e = StudioKeyboardShortcutEvent.GetPooled(KeyboardShortcutItemT.WebMouseButton5Click))
            {
                _viewStack.HandleCustomEvent(e);
            }
        }
    }

    void PreprocessKeyDownEvent(Event ev)
    {
        // Only events that name a physical key reach OnKey.
        if (ev.keyCode == KeyCode.None)
        {
            return;
        }
        OnKey(null, ev.keyCode);
    }

    /// <summary>
    /// Left, right, near and far are first turned into camera-relative world axes, then matched to
    /// a fixed align direction. Top and bottom do not depend on the camera. Near uses DownArrow,
    /// whose axis depends on the camera angle; where that axis is vertical, near and far take the
    /// floor axis across the camera's left.
    /// </summary>
    public void HandleAlignSelectingBricks(KeyboardShortcutItemT itemType)
    {
        // Stays zero for top and bottom, which skip the camera-based lookup.
        Vector3 axis = Vector3.zero;
        if (itemType == KeyboardShortcutItemT.AlignToLeft)
        {
            axis = getRelativeAxisForTranslation(KeyCode.LeftArrow);
        }
        else if (itemType == KeyboardShortcutItemT.AlignToRight)
        {
            axis = getRelativeAxisForTranslation(KeyCode.RightArrow);
        }
        else if (itemType == KeyboardShortcutItemT.AlignToNear)
        {
            axis = getRelativeAxisForTranslation(KeyCode.DownArrow);
        }
        else if (itemType == KeyboardShortcutItemT.AlignToFar)
        {
            axis = getRelativeAxisForTranslation(KeyCode.UpArrow);
        }
        // A roughly level camera moves Up and Down vertically; near is then the floor axis toward the
        // camera, and far the one away from it.
        if (axis == Vector3.up || axis == Vector3.down)
        {
            // Cross(Vector3.left, Vector3.up) is (0,0,-1), which is Vector3.back. When LeftArrow
            // maps to left, near therefore takes back and far takes forward. The axes are exact
            // world constants, so the == tests below match.
            axis = Vector3.Cross(getRelativeAxisForTranslation(KeyCode.LeftArrow), Vector3.up) * (itemType == KeyboardShortcutItemT.AlignToNear ? 1 : -1);
        }

        // Top and bottom go straight to fixed directions; the rest map the snapped world axis:
        // left to Left, right to Right, forward to Near, back to Far.
        if (itemType == KeyboardShortcutItemT.AlignToTop)
        {
            BLStudioWrapper.Instance.AlignSelectingBricks(BLStudio.AlignDirectionT.Top, true, true);
        }
        else if (itemType == KeyboardShortcutItemT.AlignToBottom)
        {
            BLStudioWrapper.Instance.AlignSelectingBricks(BLStudio.AlignDirectionT.Bottom, true, true);
        }
        else if (axis == Vector3.left)
        {
            BLStudioWrapper.Instance.AlignSelectingBricks(BLStudio.AlignDirectionT.Left, true, true);
        }
        else if (axis == Vector3.right)
        {
            BLStudioWrapper.Instance.AlignSelectingBricks(BLStudio.AlignDirectionT.Right, true, true);
        }
        else if (axis == Vector3.forward)
        {
            BLStudioWrapper.Instance.AlignSelectingBricks(BLStudio.AlignDirectionT.Near, true, true);
        }
        else if (axis == Vector3.back)
        {
            BLStudioWrapper.Instance.AlignSelectingBricks(BLStudio.AlignDirectionT.Far, true, true);
        }
    }

    void HandleSplit()
    {
        SplitMergeManager.Instance.Split();
    }

    /// <summary>
    /// The keyboard always calls Merge with false.
    /// </summary>
    void HandleMerge()
    {
        SplitMergeManager.Instance.Merge(false);
    }


    /// <summary>
    /// Turns a surface grid indexed [x, y, z] into placed parts in two passes. The first, run when
    /// eleminateOverlappedRegion is true, shifts per-axis Depth flags of surface cells beside
    /// differently facing neighbors, by coordinate parity. The second adds one part for each
    /// transform Import3DModel.GetTransformFor returns for a surface cell.
    /// </summary>
    void HandleImportObjToGameWorld_StudOut(WorldInfo[,,] world, bool eleminateOverlappedRegion = true)
    {
        List<Matrix4x4> matrix4X4s;
        if (eleminateOverlappedRegion)
        {
            // Loops run y outer, x middle and z inner; flags change in place, so whether a
            // neighbor has been visited yet depends on this order.
            for (int y = 0; y < world.GetLength(1); y++)
            {
                for (int x = 0; x < world.GetLength(0); x++)
                {
                    for (int z = 0; z < world.GetLength(2); z++)
                    {
                        WorldInfo worldInfoT = world[x, y, z];
                        // Null cells and cells not in the Surface state are skipped in both
                        // passes.
                        if (worldInfoT == null ||
                            worldInfoT.state != WorldStateT.Surface)
                        {
                            continue;
                        }
                        // X-facing cells adjust row 0 of Depth; Z-facing and Y-facing cells below
                        // do the same for rows 2 and 1.
                        if (worldInfoT.NormalDirection == NormalDirectionT.XMinus ||
                            worldInfoT.NormalDirection == NormalDirectionT.XPlus)
                        {
                            // Even x with slot 0 set checks x-1, and odd x with slot 2 set checks
                            // x+1, so the two rules never both fire on one cell.
                            if (worldInfoT.Depth[0, 0] && (x & 1) == 0)
                            {//짝수의 경우는 행의 앞쪽 열이 사라진다.
                                int adjacentColumnX = x - 1;
                                if (adjacentColumnX >= 0)
                                {
                                    WorldInfo adjacentWorldInfo = world[adjacentColumnX, y, z];
                                    if (adjacentWorldInfo != null &&
                                    adjacentWorldInfo.state == WorldStateT.Surface)
                                    {
                                        if (adjacentWorldInfo.NormalDirection != NormalDirectionT.XMinus &&
                                                   adjacentWorldInfo.NormalDirection != NormalDirectionT.XPlus)
                                        {
                                            // The flag moves from slot 0 to the middle slot 1 when
                                            // the x-1 neighbor is a surface that does not face
                                            // along X. Cell x=4 with Depth[0,0] beside a Y-facing
                                            // surface at x=3 ends with Depth[0,0] false and
                                            // Depth[0,1] true.
                                            worldInfoT.Depth[0, 0] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                    }

                                    if (y + 1 < world.GetLength(1))
                                    {
                                        adjacentWorldInfo = world[adjacentColumnX, y + 1, z];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.YMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.YPlus &&
                                        adjacentWorldInfo.Depth[1, 0])
                                        {
                                            worldInfoT.Depth[0, 0] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                    }
                                    if (z + 1 < world.GetLength(2))
                                    {//check +z area
                                        adjacentWorldInfo = world[adjacentColumnX, y, z + 1];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.ZMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.ZPlus &&
                                           adjacentWorldInfo.Depth[2, 0])
                                        {
                                            worldInfoT.Depth[0, 0] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                    }
                                }
                            }
                            // Odd-x rule. Its x+1 neighbor is even and, for the same y and z, is
                            // visited later, so that neighbor's Depth[0,0] is read before its own
                            // even rule can clear it.
                            if (worldInfoT.Depth[0, 2] && (x & 1) == 1)
                            {//홀수의 경우 행의 오른쪽 열이 사라진다.
                                int adjacentColumnX = x + 1;
                                if (adjacentColumnX < world.GetLength(0))
                                {
                                    WorldInfo adjacentWorldInfo = world[adjacentColumnX, y, z];
                                    if (adjacentWorldInfo != null && adjacentWorldInfo.state == WorldStateT.Surface)
                                    {
                                        if (adjacentWorldInfo.NormalDirection != NormalDirectionT.XMinus &&
                                                   adjacentWorldInfo.NormalDirection != NormalDirectionT.XPlus)
                                        {
                                            worldInfoT.Depth[0, 2] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                        else if ((x & 1) == 1 && adjacentWorldInfo.Depth[0, 0])
                                        {
                                            // The flag also moves when the x+1 neighbor faces
                                            // along X and has slot 0 set: x=3 with Depth[0,2]
                                            // beside x=4 holding Depth[0,0] ends with Depth[0,2]
                                            // false and Depth[0,1] true.
                                            worldInfoT.Depth[0, 2] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                    }

                                    if (y - 1 >= 0)
                                    {//Check -y
                                        adjacentWorldInfo = world[adjacentColumnX, y - 1, z];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.YMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.YPlus &&
                                           adjacentWorldInfo.Depth[1, 2])
                                        {
                                            worldInfoT.Depth[0, 2] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                    }

                                    if (y + 1 < world.GetLength(1))
                                    {
                                        //Check +y
                                        adjacentWorldInfo = world[adjacentColumnX, y + 1, z];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.YMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.YPlus &&
                                           adjacentWorldInfo.Depth[1, 0])
                                        {
                                            worldInfoT.Depth[0, 2] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                    }

                                    if (z - 1 >= 0)
                                    {
                                        //check -z area
                                        adjacentWorldInfo = world[adjacentColumnX, y, z - 1];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.ZMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.ZPlus &&
                                           adjacentWorldInfo.Depth[2, 2])
                                        {
                                            worldInfoT.Depth[0, 2] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                    }

                                    if (z + 1 < world.GetLength(2))
                                    {//check +z area
                                        adjacentWorldInfo = world[adjacentColumnX, y, z + 1];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.ZMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.ZPlus &&
                                           adjacentWorldInfo.Depth[2, 0])
                                        {
                                            worldInfoT.Depth[0, 2] = false;
                                            worldInfoT.Depth[0, 1] = true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (worldInfoT.NormalDirection == NormalDirectionT.ZMinus ||
                                 worldInfoT.NormalDirection == NormalDirectionT.ZPlus)
                        {
                            // The same parity rules along z for Z-facing cells: even z checks z-1,
                            // odd z checks z+1.
                            if (worldInfoT.Depth[2, 0] && (z & 1) == 0)
                            {//짝수의 경우는 행의 앞쪽 열이 사라진다.
                                int adjacentColumnZ = z - 1;
                                if (adjacentColumnZ >= 0)
                                {
                                    WorldInfo adjacentWorldInfo = world[x, y, adjacentColumnZ];
                                    if (adjacentWorldInfo != null &&
                                    adjacentWorldInfo.state == WorldStateT.Surface)
                                    {
                                        if (adjacentWorldInfo.NormalDirection != NormalDirectionT.ZMinus &&
                                                   adjacentWorldInfo.NormalDirection != NormalDirectionT.ZPlus)
                                        {
                                            worldInfoT.Depth[2, 0] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                    }
                                    if (x + 1 < world.GetLength(0))
                                    {
                                        adjacentWorldInfo = world[x + 1, y, adjacentColumnZ];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.XMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.XPlus &&
                                        adjacentWorldInfo.Depth[0, 0])
                                        {
                                            worldInfoT.Depth[2, 0] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                    }

                                    if (y + 1 < world.GetLength(1))
                                    {
                                        adjacentWorldInfo = world[x, y + 1, adjacentColumnZ];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.YMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.YPlus &&
                                        adjacentWorldInfo.Depth[1, 0])
                                        {
                                            worldInfoT.Depth[2, 0] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                    }
                                }
                            }
                            if (worldInfoT.Depth[2, 2] && (z & 1) == 1)
                            {//홀수의 경우 행의 오른쪽 열이 사라진다.
                                int adjacentColumnZ = z + 1;
                                if (adjacentColumnZ < world.GetLength(2))
                                {
                                    WorldInfo adjacentWorldInfo = world[x, y, adjacentColumnZ];
                                    if (adjacentWorldInfo != null && adjacentWorldInfo.state == WorldStateT.Surface)
                                    {
                                        if (adjacentWorldInfo.NormalDirection != NormalDirectionT.ZMinus &&
                                                   adjacentWorldInfo.NormalDirection != NormalDirectionT.ZPlus)
                                        {
                                            worldInfoT.Depth[2, 2] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                        else if ((z & 1) == 1 && adjacentWorldInfo.Depth[2, 0])
                                        {
                                            worldInfoT.Depth[2, 2] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                    }

                                    if (x - 1 >= 0)
                                    {
                                        //check -x
                                        adjacentWorldInfo = world[x - 1, y, adjacentColumnZ];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.XMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.XPlus &&
                                           adjacentWorldInfo.Depth[0, 2])
                                        {
                                            worldInfoT.Depth[2, 2] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                    }

                                    if (x + 1 < world.GetLength(0))
                                    {
                                        //Check +x
                                        adjacentWorldInfo = world[x + 1, y, adjacentColumnZ];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.XMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.XPlus &&
                                           adjacentWorldInfo.Depth[0, 0])
                                        {
                                            worldInfoT.Depth[2, 2] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                    }

                                    if (y - 1 >= 0)
                                    {
                                        //check - y area
                                        adjacentWorldInfo = world[x, y - 1, adjacentColumnZ];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.YMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.YPlus &&
                                           adjacentWorldInfo.Depth[1, 2])
                                        {
                                            worldInfoT.Depth[2, 2] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                    }
                                    if (y + 1 < world.GetLength(1))
                                    {//check +y area
                                        adjacentWorldInfo = world[x, y + 1, adjacentColumnZ];
                                        if (adjacentWorldInfo != null &&
                                           adjacentWorldInfo.state == WorldStateT.Surface &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.YMinus &&
                                           adjacentWorldInfo.NormalDirection == NormalDirectionT.YPlus &&
                                           adjacentWorldInfo.Depth[1, 0])
                                        {
                                            worldInfoT.Depth[2, 2] = false;
                                            worldInfoT.Depth[2, 1] = true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (worldInfoT.NormalDirection == NormalDirectionT.YMinus ||
                               worldInfoT.NormalDirection == NormalDirectionT.YPlus)
                        {
                            // The same parity rules along y for Y-facing cells: even y checks y-1,
                            // odd y checks y+1.
                            if (worldInfoT.Depth[1, 0] && (y & 1) == 0)
                            {//짝수의 경우는 행의 앞쪽 열이 사라진다.
                                int adjacentColumnY = y - 1;
                                if (adjacentColumnY >= 0)
                                {
                                    WorldInfo adjacentWorldInfo = world[x, adjacentColumnY, z];
                                    if (adjacentWorldInfo != null &&
                                    adjacentWorldInfo.state == WorldStateT.Surface)
                                    {
                                        if (adjacentWorldInfo.NormalDirection != NormalDirectionT.YMinus &&
                                               adjacentWorldInfo.NormalDirection != NormalDirectionT.YPlus)
                                        {
                                            worldInfoT.Depth[1, 0] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }

                                    }
                                    if (x + 1 < world.GetLength(0))
                                    {
                                        adjacentWorldInfo = world[x + 1, adjacentColumnY, z];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.XMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.XPlus &&
                                        adjacentWorldInfo.Depth[0, 0])
                                        {
                                            worldInfoT.Depth[1, 0] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }
                                    }
                                    if (z + 1 < world.GetLength(2))
                                    {
                                        adjacentWorldInfo = world[x, adjacentColumnY, z + 1];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.ZMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.ZPlus &&
                                        adjacentWorldInfo.Depth[2, 0])
                                        {
                                            worldInfoT.Depth[1, 0] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }
                                    }
                                }
                            }

                            if (worldInfoT.Depth[1, 2] && (y & 1) == 1)
                            {//홀수의 경우 행의 오른쪽 열이 사라진다.
                                int adjacentColumnY = y + 1;
                                if (adjacentColumnY < world.GetLength(1))
                                {
                                    WorldInfo adjacentWorldInfo = world[x, adjacentColumnY, z];
                                    if (adjacentWorldInfo != null && adjacentWorldInfo.state == WorldStateT.Surface)
                                    {
                                        if (adjacentWorldInfo.NormalDirection != NormalDirectionT.YMinus &&
                                                   adjacentWorldInfo.NormalDirection != NormalDirectionT.YPlus)
                                        {
                                            worldInfoT.Depth[1, 2] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }
                                        else if ((y & 1) == 1 && adjacentWorldInfo.Depth[1, 0])
                                        {
                                            worldInfoT.Depth[1, 2] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }
                                    }
                                    if (x - 1 >= 0)
                                    {
                                        adjacentWorldInfo = world[x - 1, adjacentColumnY, z];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.XMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.XPlus &&
                                        adjacentWorldInfo.Depth[0, 2])
                                        {
                                            worldInfoT.Depth[1, 2] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }
                                    }
                                    if (x + 1 < world.GetLength(0))
                                    {
                                        adjacentWorldInfo = world[x + 1, adjacentColumnY, z];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.XMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.XPlus &&
                                        adjacentWorldInfo.Depth[0, 0])
                                        {
                                            worldInfoT.Depth[1, 2] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }
                                    }

                                    if (z - 1 >= 0)
                                    {
                                        adjacentWorldInfo = world[x, adjacentColumnY, z - 1];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.ZMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.ZPlus &&
                                        adjacentWorldInfo.Depth[2, 2])
                                        {
                                            worldInfoT.Depth[1, 2] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }
                                    }
                                    if (z + 1 < world.GetLength(2))
                                    {
                                        adjacentWorldInfo = world[x, adjacentColumnY, z + 1];
                                        if (adjacentWorldInfo != null &&
                                        adjacentWorldInfo.state == WorldStateT.Surface &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.ZMinus &&
                                        adjacentWorldInfo.NormalDirection == NormalDirectionT.ZPlus &&
                                        adjacentWorldInfo.Depth[2, 0])
                                        {
                                            worldInfoT.Depth[1, 2] = false;
                                            worldInfoT.Depth[1, 1] = true;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }
        //Eleminate overlapped region is completed.
        //Add each brick.
        for (int y = 0; y < world.GetLength(1); y++)
        {
            // Second pass: each surface cell yields one part per matrix returned for it, all with
            // the same part file and color code.
            for (int x = 0; x < world.GetLength(0); x++)
            {
                for (int z = 0; z < world.GetLength(2); z++)
                {
                    WorldInfo worldInfoT = world[x, y, z];
                    if (worldInfoT == null ||
                        worldInfoT.state != WorldStateT.Surface)
                    {
                        continue;
                    }
                    matrix4X4s = Import3DModel.GetTransformFor(worldInfoT, x, y, z);
                    for (int i = 0; i < matrix4X4s.Count; i++)
                    {
                        // A new part for each matrix, added straight to BLStudio.Instance.
                        LDrawPart partReference = new LDrawPart("3024.dat");
                        partReference.ColorCode = 15;
                        partReference.TransformMatrix = matrix4X4s[i];
                        BLStudio.Instance.addBrick(partReference);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Simpler placement: one part per surface cell with identity rotation at (x*20, y*-24, z*20).
    /// Cell (1,2,3) lands at (20,-48,60), so a larger y places the part lower on the Y axis.
    /// </summary>
    void HandleImportObjToGameWorld_StudUp(WorldInfo[,,] world)
    {
        for (int y = 0; y < world.GetLength(1); y++)
        {
            for (int x = 0; x < world.GetLength(0); x++)
            {
                for (int z = 0; z < world.GetLength(2); z++)
                {
                    WorldInfo worldInfoT = world[x, y, z];
                    if (worldInfoT == null ||
                        worldInfoT.state != WorldStateT.Surface)
                    {
                        continue;
                    }
                    else
                    {
                        LDrawPart partReference = new LDrawPart("3005.dat");
                        partReference.ColorCode = 15;
                        // y is scaled by a negative factor, so the grid's y index runs opposite to
                        // world Y.
                        partReference.TransformMatrix = Matrix4x4.TRS(
                            new Vector3(x * 20, y * -24, z * 20),
                            Quaternion.identity, Vector3.one);
                        BLStudio.Instance.addBrick(partReference);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Zenject method injection. It only stores references, but initDictionary in Start reads
    /// several of them, so it must run before Start.
    /// </summary>
    [Inject]
    public void Init(
        SignalBus signalBus,
        IBffAccessTokenService bffAccessTokenService,
        IBasePlatePreferences basePlatePreferences,
        IRecentWidgetPreferences recentWidgetPreferences,
        IActionPaletteService actionPaletteService,
        ISelectedColorService selectedColorService,
        Preferences preferences,
        SelectionManager selectionManager,
        IKeyboardShortcutsMapService keyboardShortcutsMapService,
        IViewStack viewStack,
        IFeatureFlags featureFlags,
        ILoadedModelColorService loadedModelColorService,
        FlexibleBrickManager flexibleBrickManager)
    {
        this._signalBus = signalBus;
        this._bffAccessTokenService = bffAccessTokenService;
        this._basePlatePreferences = basePlatePreferences;
        this._recentWidgetPreferences = recentWidgetPreferences;
        this._actionPaletteService = actionPaletteService;
        this._selectedColorService = selectedColorService;
        this._preferences = preferences;
        this._selectionManager = selectionManager;
        this._keyboardShortcutsMapService = keyboardShortcutsMapService;
        this._viewStack = viewStack;
        this._flexibleBrickManager = flexibleBrickManager;
        this._loadedModelColorService = loadedModelColorService;
        this._featureFlags = featureFlags;
    }
    /// <summary>
    /// Shared by all instances and all listeners: OnKey resets it for each key, an onKey listener
    /// that sets it true stops the rest of OnKey, and HandleEscape checks it again.
    /// </summary>
    public static bool IsKeyHandled;

    /// <summary>
    /// Lazily built platform default map, separate from the live map: static shortcuts, then
    /// platform defaults, then de-duplication. It is built once and cached, so it reflects the
    /// arrow and WASD keysets at first access, and later keyset changes do not rebuild it.
    /// </summary>
    public Dictionary<string, KeyboardShortcutItemT> DefaultKeyStringToShortcutItemDic
    {
        get
        {
            if ( m_DefaultKeyStringToShortcutItemDic == null )
            {
                m_DefaultKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
                // Static entries go in first here too, so the Add calls in resetCustomShortcut_*
                // must not meet any of their key strings.
                InitStaticShortcuts(m_DefaultKeyStringToShortcutItemDic);
                if ( Application.platform == RuntimePlatform.OSXEditor ||
                    Application.platform == RuntimePlatform.OSXPlayer )
                {
                    resetCustomShortcut_Mac( m_DefaultKeyStringToShortcutItemDic );
                }
                else
                {
                    resetCustomShortcut_Win( m_DefaultKeyStringToShortcutItemDic );
                }
                removeDuplicatedKeyMap( m_DefaultKeyStringToShortcutItemDic );
            }

            return m_DefaultKeyStringToShortcutItemDic;
        }
    }

    //단축키 매핑 테이블 초기화시 사용
    private Dictionary<string, KeyboardShortcutItemT> m_DefaultKeyStringToShortcutItemDic = null;

    /// <summary>
    /// Undo action for the current run of keyboard moves or rotations of bricks; null until the
    /// first press of a run and reset by HandleSelectionStateChanged.
    /// </summary>
    TransformBricksAction transformBricksAction;
    private bool ignoreDuplicatedPaste;
    private bool isLastSelectedItemTextBox;
    private float lastPasteTime;
    private ILoadedModelColorService _loadedModelColorService;

    /// <summary>
    /// When true, OnKey drops every key at its first step.
    /// </summary>
    public bool IgnoreEvent { get; set; }
    /// <summary>
    /// When true, the non-Mac text-box path calls HandleUnSupportedShortcut instead of running file
    /// shortcuts; no other code in this class reads it.
    /// </summary>
    public bool IsTutorialModeOn { get; set; }
}
