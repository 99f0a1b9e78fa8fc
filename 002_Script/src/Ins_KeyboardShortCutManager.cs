/*
 * Turns Unity key-down events into editor commands for the instruction maker. At Start, the live
 * map is built: it takes the bindings saved in preferences, adds the static shortcuts from the
 * injected map service, adds platform defaults when nothing was saved, and removes duplicate
 * bindings. It then announces the result with KeyboardShortcutsUpdatedSignal. The map uses
 * lowercase key strings such as "ctrl+a" as keys and KeyboardShortcutItemT commands as values.
 * Each key press flows from OnGUI through PreprocessKeyDownEvent to OnKey, which offers it to the
 * view stack, then to static onKey listeners, and finally to handleKey or a text-box handler.
 * Lookups rebuild the key string from the modifier keys currently held, so stored bindings must
 * use the same lowercase "shift+cmd+ctrl+alt+key" order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Studio.DataModel.Preferences.DataTypes;
using Zenject;
using Script.InstructionMaker;
using Script.Services;
using Script.Supports.Events;
using Studio.Application.Signals;
using Studio.DataModel.Preferences;
using Studio.UI;

/// <summary>
/// Reached from elsewhere through the static current field, which Start sets once the maps are
/// built and OnDestroy clears.
/// </summary>
public class Ins_KeyboardShortCutManager : MonoBehaviour
{
    /// <summary>
    /// These four services are set by the Zenject Init method. initDictionary and OnKey dereference
    /// them, so Init must have run before Start.
    /// </summary>
    private Ins_PageDesignZoomController _insPageDesignZoomController;
    private SignalBus _signalBus;
    private IKeyboardShortcutsMapService _keyboardShortcutsMapService;
    private IViewStack _viewStack;

    public delegate void KeyCodeDelegate(KeyCode key);
    /// <summary>
    /// Static listeners receive every key that neither view stack handler consumed. They run before
    /// the filter-tag and text-box checks, and they cannot stop the handling that follows.
    /// </summary>
    public static KeyCodeDelegate onKey;
    /// <summary>
    /// Groups commands by the family names shown in the shortcut list. A command's family does not
    /// follow its enum prefix: etc_SetAsOrigin sits under "Step Editor" and the step navigation
    /// commands under "Etc".
    /// </summary>
    public Dictionary<string, List<KeyboardShortcutItemT>> FamilyNameToCustomShortcutItemListDic { get { return m_familyNameToCustomShortcutItemListDic; } }
    Dictionary<string, List<KeyboardShortcutItemT>> m_familyNameToCustomShortcutItemListDic = new Dictionary<string, List<KeyboardShortcutItemT>>();

    /// <summary>
    /// Live lookup used by GetShortcutItem and CheckIsValid. Keys are lowercase, modifier-prefixed
    /// strings such as "shift+ctrl+v"; values are the bound commands.
    /// </summary>
    public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic { get { return m_keyStringToShortcutItemDic; } }
    /// <summary>
    /// Replaced once in initDictionary by the map loaded from preferences. UpdateShortcut later
    /// refills whatever dictionary this field then holds, rather than replacing it.
    /// </summary>
    private Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();

    private Dictionary<string, KeyboardShortcutItemT> m_DefaultKeyStringToShortcutItemDic;
    /// <summary>
    /// A separate map holding the shortcuts a fresh install would get. It is built without touching
    /// the live map, so it can be read without changing current bindings.
    /// </summary>
    public Dictionary<string, KeyboardShortcutItemT> DefaultKeyStringToShortcutItemDic
    {
        get
        {
            // Built on the first read and cached after that, so the platform check and
            // deduplication run once per instance.
            if (m_DefaultKeyStringToShortcutItemDic == null)
            {
                m_DefaultKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
                // Static shortcuts go in first. The platform defaults that follow use Add, which
                // throws ArgumentException if a static shortcut already uses one of their key
                // strings, so the two sets must not overlap.
                InitStaticShortcuts(m_DefaultKeyStringToShortcutItemDic);

                // Only the macOS editor and player get Cmd-based defaults. Every other platform
                // gets the Ctrl-based set.
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    resetCustomShortcut_Mac(m_DefaultKeyStringToShortcutItemDic);
                }
                else
                {
                    resetCustomShortcut_Win(m_DefaultKeyStringToShortcutItemDic);
                }

                // Keeps one key string per non-static command, matching what initDictionary does
                // to the live map.
                removeDuplicatedKeyMap(m_DefaultKeyStringToShortcutItemDic);
            }

            return m_DefaultKeyStringToShortcutItemDic;
        }
    }

    /// <summary>
    /// When true, OnKey returns at once, so no shortcut, view-stack event or onKey listener sees
    /// the key.
    /// </summary>
    public bool IgnoreEvent { get; set; }
    /// <summary>
    /// In the code shown, this is read only by the text-box handler, where it blocks even the file
    /// commands.
    /// </summary>
    public bool IsTutorialModeOn { get; set; }

    private bool ignoreDuplicatedPaste = false;
    /// <summary>
    /// Rewritten on every key that reaches the text-box check in OnKey.
    /// </summary>
    private bool isLastSelectedItemTextBox = false;
    private float lastPasteTime = 0;

	/// <summary>
	/// Must run once per instance: the family names are added with Add, so a second call would
	/// throw ArgumentException on "File". It needs _signalBus and _keyboardShortcutsMapService,
	/// which Init supplies.
	/// </summary>
	void initDictionary()
    {
	    List<KeyboardShortcutItemT> _list = new List<KeyboardShortcutItemT>();
        //file
        _list = new List<KeyboardShortcutItemT>();
		// Each family gets a new list before its entries are added, so no two families share a
		// list instance.
		m_familyNameToCustomShortcutItemListDic.Add ("File", _list);
		_list.Add (KeyboardShortcutItemT.file_Open);
		_list.Add (KeyboardShortcutItemT.file_Save);
		_list.Add (KeyboardShortcutItemT.file_SaveAs);
		_list.Add (KeyboardShortcutItemT.file_Quit);
		_list.Add (KeyboardShortcutItemT.edit_ExportSelected);

		_list = new List<KeyboardShortcutItemT>();
		//Edit
		m_familyNameToCustomShortcutItemListDic.Add ("Edit", _list);
		_list.Add (KeyboardShortcutItemT.edit_Undo);
		_list.Add (KeyboardShortcutItemT.edit_Redo);
		_list.Add (KeyboardShortcutItemT.object_Delete);


		_list = new List<KeyboardShortcutItemT>();
		//Arrange
		m_familyNameToCustomShortcutItemListDic.Add ("Arrange", _list);
		_list.Add (KeyboardShortcutItemT.Arrange_BringForward);
		_list.Add (KeyboardShortcutItemT.Arrange_BringtoFront);
		_list.Add (KeyboardShortcutItemT.Arrange_SendBackward);
		_list.Add (KeyboardShortcutItemT.Arrange_SendtoBack);

		_list = new List<KeyboardShortcutItemT>();
		//View
		m_familyNameToCustomShortcutItemListDic.Add ("View", _list);
		_list.Add (KeyboardShortcutItemT.View_TggleBriefingPanel);
		_list.Add (KeyboardShortcutItemT.View_TggleInspectorPanel);

		_list = new List<KeyboardShortcutItemT>();
		//ToolBar
		m_familyNameToCustomShortcutItemListDic.Add ("Toolbar", _list);
		_list.Add (KeyboardShortcutItemT.SelectionToolbox_SelectTool_Default);
		_list.Add (KeyboardShortcutItemT.SelectionToolbox_SelectTool_Color);
		_list.Add (KeyboardShortcutItemT.SelectionToolbox_SelectTool_Type);
        _list.Add(KeyboardShortcutItemT.SelectionToolbox_SelectTool_ColorAndType);
        _list.Add(KeyboardShortcutItemT.selectionToolbox_SelectTool_Connected);
        _list.Add(KeyboardShortcutItemT.SelectionToolbox_SelectTool_Cycle);
        _list.Add(KeyboardShortcutItemT.selectionToolbox_SelecttTool_InvertSelection);

        _list = new List<KeyboardShortcutItemT>();
		//StepEditor
		m_familyNameToCustomShortcutItemListDic.Add ("Step Editor", _list);
		_list.Add (KeyboardShortcutItemT.stepEditor_AddSubmodel);
		_list.Add (KeyboardShortcutItemT.stepEditor_DeleteSubmodel);
        _list.Add(KeyboardShortcutItemT.etc_SetAsOrigin);

        _list = new List<KeyboardShortcutItemT>();
		//Etc.
		m_familyNameToCustomShortcutItemListDic.Add ("Etc", _list);
		_list.Add (KeyboardShortcutItemT.StepEditor_previousStep);
		_list.Add (KeyboardShortcutItemT.StepEditor_nextStep);
		_list.Add (KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToPreviousStep);
		_list.Add (KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToNextStep);
		_list.Add (KeyboardShortcutItemT.stepEditor_MoveToFirstStep);
		_list.Add (KeyboardShortcutItemT.stepEditor_MoveToLastStep);
		_list.Add (KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToPreviousStep_FromUI);
		_list.Add (KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToNextStep_FromUI);
		_list.Add (KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToPreviousStep_Alt);
		_list.Add (KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToNextStep_Alt);


		// The bindings saved in preferences become the live map. Everything below edits that map.
		m_keyStringToShortcutItemDic = Preferences.Instance.Ins_KeyboardShortcutPref.KeyStringToShortcutItemDic;


        bool isStudioKeyEmpty = false;
        // An empty saved map means the user has no bindings stored, which later triggers the
        // platform defaults.
        isStudioKeyEmpty = m_keyStringToShortcutItemDic.Count == 0;

        // When a saved map has bindings but neither "a" nor "d" is bound, the step navigation
        // defaults are added. The loop below cancels this if some other key already triggers
        // previous or next step. For example, a map containing only "left"→StepEditor_previousStep
        // gets no "a" or "d".
        if (isStudioKeyEmpty == false && m_keyStringToShortcutItemDic.ContainsKey("a") == false && m_keyStringToShortcutItemDic.ContainsKey("d") == false)
        {
            bool existPrev = false;
            foreach (var element in m_keyStringToShortcutItemDic)
            {
                if (element.Value == KeyboardShortcutItemT.StepEditor_previousStep || element.Value == KeyboardShortcutItemT.StepEditor_nextStep)
                {
                    existPrev = true;
                    break;
                }
            }

            if(existPrev == false)
            {
                // The indexer is used here. Both keys were just checked to be absent, so nothing
                // is overwritten.
                m_keyStringToShortcutItemDic["a"] = KeyboardShortcutItemT.StepEditor_previousStep;
                m_keyStringToShortcutItemDic["d"] = KeyboardShortcutItemT.StepEditor_nextStep;
            }
        }

        if (isStudioKeyEmpty == true)
            m_keyStringToShortcutItemDic.Clear();
        // TryAdd keeps any binding already in the map, so a saved user binding on the same key
        // string wins over a static shortcut.
        InitStaticShortcuts();
        // Defaults are added only when nothing was saved. Because they use Add, none of their key
        // strings may already be in the map after the static shortcuts were merged.
        if (isStudioKeyEmpty == true)
        {
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                resetCustomShortcut_Mac();
            }
            else
            {
                resetCustomShortcut_Win();
            }
        }

        // Runs after both sources are merged, so a command bound twice (once by preferences and
        // once by defaults) keeps a single key string.
        removeDuplicatedKeyMap();

        // Fired after the map is final, so listeners read the finished bindings.
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }

    /// <summary>
    /// With no argument it fills the live map, and the default-map getter passes its own
    /// dictionary. Existing entries are never overwritten: if the target already maps a key string,
    /// the static entry for it is dropped.
    /// </summary>
    void InitStaticShortcuts(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null) keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;

        foreach (var item in _keyboardShortcutsMapService.StaticKeyStringToShortcutItemDic)
        {
            keyStringToShortcutItemDic.TryAdd(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Adds nine Cmd-based defaults. Each key is built from the KeyCode name and lowercased, so
    /// "Cmd+Alt+" plus "Alpha1" becomes "cmd+alt+alpha1", the same string GetShortcutItem produces
    /// for that press. Add throws if the target already holds any of these keys.
    /// </summary>
    void resetCustomShortcut_Mac(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;

        keyStringToShortcutItemDic.Add( KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.StepEditor_previousStep);
        keyStringToShortcutItemDic.Add( KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.StepEditor_nextStep);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.A.ToString()).ToLower(), KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToPreviousStep);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.D.ToString()).ToLower(), KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToNextStep);
        keyStringToShortcutItemDic.Add(("Cmd+Alt+" + KeyCode.Alpha1.ToString()).ToLower(), KeyboardShortcutItemT.View_TggleBriefingPanel);
        keyStringToShortcutItemDic.Add(("Cmd+Alt+" + KeyCode.Alpha2.ToString()).ToLower(), KeyboardShortcutItemT.View_TggleInspectorPanel);
        keyStringToShortcutItemDic.Add(KeyCode.V.ToString().ToLower(), KeyboardShortcutItemT.SelectionToolbox_SelectTool_Default);
        // "shift+" comes before "Cmd+" because GetShortcutItem appends Shift first: Shift+Cmd+V
        // becomes "shift+cmd+v".
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.SelectionToolbox_SelectTool_Cycle);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.selectionToolbox_SelecttTool_InvertSelection);
    }

    /// <summary>
    /// The same nine defaults as the Mac set, with Ctrl in place of Cmd. The same Add rule applies,
    /// so the target must not already hold these key strings.
    /// </summary>
    void resetCustomShortcut_Win(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;

        keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.StepEditor_previousStep);
        keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.StepEditor_nextStep);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.A.ToString()).ToLower(), KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToPreviousStep);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.D.ToString()).ToLower(), KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToNextStep);
        keyStringToShortcutItemDic.Add(("Ctrl+Alt+" + KeyCode.Alpha1.ToString()).ToLower(), KeyboardShortcutItemT.View_TggleBriefingPanel);
        keyStringToShortcutItemDic.Add(("Ctrl+Alt+" + KeyCode.Alpha2.ToString()).ToLower(), KeyboardShortcutItemT.View_TggleInspectorPanel);
        keyStringToShortcutItemDic.Add(KeyCode.V.ToString().ToLower(), KeyboardShortcutItemT.SelectionToolbox_SelectTool_Default);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.SelectionToolbox_SelectTool_Cycle);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.selectionToolbox_SelecttTool_InvertSelection);
    }

    /// <summary>
    /// Leaves at most one key string per non-static command, removing the later duplicates. With no
    /// argument it works on the live map.
    /// </summary>
    void removeDuplicatedKeyMap(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;

        // checkList records the first key string seen for each command. removeKeyList collects the
        // keys to drop.
        Dictionary<KeyboardShortcutItemT, string> checkList = new Dictionary<KeyboardShortcutItemT, string>();
        List<string> removeKeyList = new List<string>();
        foreach (var pair in keyStringToShortcutItemDic)
        {
            // Static commands are skipped, so they may stay bound to several key strings.
            if (pair.Value.IsStaticShortcut()) continue;

            if (checkList.ContainsKey(pair.Value) == false)
            {
                // The first pair met while enumerating keeps its binding. For example, if "a" and
                // "left" both map to StepEditor_previousStep, whichever is enumerated second is
                // removed.
                checkList[pair.Value] = pair.Key;
            }
            else
            {
                removeKeyList.Add(pair.Key);
            }
        }

        // Removal happens after the loop, because changing a Dictionary while a foreach walks it
        // throws InvalidOperationException.
        foreach (var key in removeKeyList)
        {
            keyStringToShortcutItemDic.Remove(key);
        }
    }

    /// <summary>
    /// Returns false only when the key string is already bound to a different command. An unbound
    /// key, or rebinding the same command to its own key, returns true. Static shortcuts in the
    /// live map count as taken.
    /// </summary>
    public bool CheckIsValid(KeyboardShortcutItemT item, string newKeyString)
    {
        KeyboardShortcutItemT existed;
        if(m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out existed))
        {
            if (existed != item)
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Replaces all live bindings with the given set. Since the source is a dictionary, its keys
    /// are distinct and the Adds below cannot collide.
    /// </summary>
    public void UpdateShortcut(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic)
    {
        // Clears and refills the existing dictionary in place, so code holding the
        // KeyStringToShortcutItemDic reference sees the new bindings.
        m_keyStringToShortcutItemDic.Clear();
        foreach (var pair in keyStringToShortcutItemDic)
        {
            m_keyStringToShortcutItemDic.Add(pair.Key, pair.Value);
        }

        // Fired after the copy completes, so listeners never see a half-filled map.
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }

    #region inputTest

    /// <summary>
    /// Unity can call OnGUI several times per frame, once per GUI event. Only key-down events go
    /// on.
    /// </summary>
    void OnGUI()
    {
        Event e = Event.current;

        // rawType reports the original event type even after another GUI handler has marked the
        // event used, so key presses are still caught.
        if (e.rawType == EventType.KeyDown)
        {
            PreprocessKeyDownEvent(e);
        }
    }

    /// <summary>
    /// Turns a GUI key-down event into the KeyCode-based OnKey call.
    /// </summary>
    private void PreprocessKeyDownEvent(Event ev)
    {
        bool bCommand = (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) ? ((ev.modifiers & EventModifiers.Command) == EventModifiers.Command) : ((ev.modifiers & EventModifiers.Control) == EventModifiers.Control);
        bool bShift = (ev.modifiers & EventModifiers.Shift) == EventModifiers.Shift;
        bool bAlternate = (ev.modifiers & EventModifiers.Alt) == EventModifiers.Alt;

        // Unity also sends key-down events that carry only a typed character with KeyCode.None.
        // Those have no shortcut, so they are dropped.
        if (ev.keyCode == KeyCode.None)
            return;
        // No source object is passed. The modifier state is re-read from held keys during lookup
        // instead.
        OnKey(null, ev.keyCode);
    }

    /// <summary>
    /// Dispatches in a fixed order, and the first taker stops the rest. The order is: a shortcut
    /// event to the view stack; the raw key to the view stack; onKey listeners; a stop if NGUI tag
    /// filtering is active; then the text-box or normal handler.
    /// </summary>
    public void OnKey(GameObject obj, KeyCode key)
    {
        if (IgnoreEvent)
            return;

        KeyboardShortcutItemT itemT;
        // Only a key string bound to a command produces a shortcut event. Unbound keys skip
        // straight to the raw key event.
        if (TryGetShortcutItem(key, out itemT))
        {
            // The pooled event is disposed when the using block ends, including on the early
            // return.
            using (var evt = StudioKeyboardShortcutEvent.GetPooled(itemT))
            {
                if (_viewStack.HandleCustomEvent(evt))
                {
                    return;
                }
            }
        }

        // The raw key is offered even when it had a binding that no view consumed.
        using (var evt = NGUIKeyDownEvent.GetPooled(key))
        {
            if (_viewStack.HandleCustomEvent(evt))
            {
                return;
            }
        }


        // Listeners run for every key that gets this far, whether or not it has a binding.
        if (onKey != null)
        {
            onKey(key);
        }

        // While any entry exists in UICamera.filterEventNotifyByTag, shortcut commands are
        // suppressed. The onKey listeners above have already run.
        if (UICamera.filterEventNotifyByTag.Count > 0)
            return;
       
        // The text-box check uses the NGUI selection at the moment of the key press.
        isLastSelectedItemTextBox = IsFocusInTextBox();

        // Platforms differ only in which text-box handler runs. Outside text boxes both use
        // handleKey.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (isLastSelectedItemTextBox == false)
            {
                handleKey(key);
            }
            else
            {
                handleKey_inTextBox_Mac(key);
            }
        }
        else
        {
            if (isLastSelectedItemTextBox == false)
            {
                handleKey(key);
            }
            else
            {
                handleKey_inTextBox_Window(key);
            }
        }

    }

    /// <summary>
    /// A text box means the NGUI-selected object carries a UIInput component. Returns false when
    /// nothing is selected.
    /// </summary>
    public static bool IsFocusInTextBox()
    {
        if (UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
        {
            return true;
        }
        return false;
    }

    public void handleKey_inTextBox_Mac(KeyCode key)
    {
    }

    /// <summary>
    /// While typing, only Open, Save and Save As act. Letters such as "a", "d" or "v" stay text and
    /// do not trigger their bindings.
    /// </summary>
    public void handleKey_inTextBox_Window(KeyCode keycode)
    {
        KeyboardShortcutItemT shortcutItem = GetShortcutItem(keycode);
        // Tutorial mode blocks even these commands. The lookup above has no side effects, so
        // running it first is harmless.
        if (IsTutorialModeOn)
        {
            HandleUnSupportedShortcut(keycode);
            return;
        }


        switch (shortcutItem)
        {
            case KeyboardShortcutItemT.file_Save:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleSaveModel();
                    break;
                }
            case KeyboardShortcutItemT.file_SaveAs:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleSaveAsModel();
                    break;
                }
            case KeyboardShortcutItemT.file_Open:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleOpen();
                    break;
                }
        }
    }

    /// <summary>
    /// The enum value 0 means "no binding", so no real command may use 0.
    /// </summary>
    public bool TryGetShortcutItem(KeyCode keyCode, out KeyboardShortcutItemT shortcut)
    {
        shortcut = GetShortcutItem(keyCode);
        // For example, an unbound key gets default(KeyboardShortcutItemT) from GetShortcutItem,
        // which compares equal to 0 and returns false.
        return shortcut != 0;
    }

    /// <summary>
    /// True only on the macOS editor or player while either Command key is held. Elsewhere it is
    /// always false.
    /// </summary>
    public static bool IsCommand
    {
        get
        {
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Each helper checks the left and right key, so either side counts as the modifier.
    /// </summary>
    public static bool IsCtrl { get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); } }
    public static bool IsShift { get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); } }
    public static bool IsAlt { get { return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt); } }

    /// <summary>
    /// Builds the lookup string from the modifier keys held at this moment, not from the event's
    /// modifier flags. On Windows, holding Shift and Ctrl while pressing V gives "Shift+Ctrl+V" →
    /// "shift+ctrl+v" → selectionToolbox_SelecttTool_InvertSelection.
    /// </summary>
    public KeyboardShortcutItemT GetShortcutItem(KeyCode keycode)
    {
        bool Command = IsCommand;
        bool Shift = IsShift;
        bool Alt = IsAlt;
        bool Ctrl = IsCtrl;

        //currently only key down event can connect with shortcut only commands.
        string keyString = (Shift ? "Shift+" : "") + (Command ? "Cmd+" : "") + (Ctrl ? "Ctrl+" : "") + (Alt ? "Alt+" : "") + keycode.ToString();
        keyString = keyString.ToLower().Trim();
        // Missing key strings return default(KeyboardShortcutItemT), which TryGetShortcutItem
        // reads as no binding.
        return m_keyStringToShortcutItemDic.GetValueOrDefault(keyString);
    }

    /// <summary>
    /// Runs the command bound to the key. Most cases first check that the needed singleton exists
    /// or that the editor is in the right mode; unbound keys return at once.
    /// </summary>
    public void handleKey(KeyCode keycode)
    {
        KeyboardShortcutItemT shortcutItem;
        if (TryGetShortcutItem(keycode, out shortcutItem) == false) return;

        switch (shortcutItem)
        {
            // Escape only clears the current selection.
            case KeyboardShortcutItemT.etc_Esc:
                {
                    HandleEscape();
                    break;
                }
            case KeyboardShortcutItemT.file_Open:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleOpen();
                    break;
                }
            case KeyboardShortcutItemT.file_Save:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleSaveModel();
                    break;
                }
            case KeyboardShortcutItemT.file_SaveAs:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleSaveAsModel();
                    break;
                }
            case KeyboardShortcutItemT.file_Quit:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleExit();
                    break;
                }
            case KeyboardShortcutItemT.edit_Undo:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleUndo();
                    break;
                }
            case KeyboardShortcutItemT.edit_Redo:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleRedo();
                    break;
                }
            case KeyboardShortcutItemT.edit_Cut:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleCut();
                    break;
                }
            case KeyboardShortcutItemT.edit_Copy:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleCopy();
                    break;
                }
            case KeyboardShortcutItemT.object_Delete:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleDelete();
                    break;
                }
            case KeyboardShortcutItemT.file_Paste:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandlePaste();
                    break;
                }
            // Page Design resets its zoom to 1 through the injected controller. Other modes fit
            // the step editor viewport.
            case KeyboardShortcutItemT.etc_ZoomToFit:
                {
                    if(InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
                    {
                        _insPageDesignZoomController.TrySetZoomValue(1);
                    }
                    else{
                          Ins_StepEditor_Viewport.Current.zoomToFit();
                    }
                    break;
                }
            // Only in Step Editor mode. It sets the orbit origin at the last position the brick
            // control hit.
            case KeyboardShortcutItemT.etc_SetAsOrigin:
                {
                    if (Ins_StepEditor_Viewport.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                        Ins_MenuHandler.Current.HandleSetAsOrigin(Ins_StepEditor_Viewport.Current.ViewportCameraRig.OrbitControl, Ins_StepEditor_Viewport.Current.ViewportBrickControl.LastHittedPos);
                    break;
                }
            // Toggles based on Screen.fullScreen at the moment of the press.
            case KeyboardShortcutItemT.etc_FullScreen:
                {
                    if (Ins_MenuHandler.Current != null)
                    {
                        if (!Screen.fullScreen)
                        {
                            Ins_MenuHandler.Current.HandleEnterFullScreen();
                        }
                        else{
                            Ins_MenuHandler.Current.HandleExitFullScreen();
                        }
                    }
                    break;
                }
            case KeyboardShortcutItemT.stepEditor_AddSubmodel:
                {
                    if (Ins_MenuHandler.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                        Ins_MenuHandler.Current.HandleCreateIntoSubmodel();
                    break;
                }
            case KeyboardShortcutItemT.stepEditor_DeleteSubmodel:
                {
                    // Whether Shift is held is read again here and passed to the release call.
                    if (Ins_MenuHandler.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                        Ins_MenuHandler.Current.HandleReleaseSubmodel(null, false, IsShift);
                    break;
                }
            case KeyboardShortcutItemT.selectionToolbox_SelecttTool_InvertSelection:
                {
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.InvertSelection();
                    break;
                }
            case KeyboardShortcutItemT.edit_ExportSelected:
                {
                    if (Ins_MainMenu.Current != null)
                        Ins_MainMenu.Current.OnClickExport();
                    break;
                }
            // Moves one step back in Step Editor mode, or one page card back in Page Design. For
            // steps [s0, s1, s2] with s2 current, the index is 2 and s1 becomes current.
            case KeyboardShortcutItemT.StepEditor_previousStep:
                {
                    if (InstructionModeUIManager.Current != null)
                    {
                        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                        {
                            var currentStep = Ins_StepEditor.Current.CurrentStep;
                            if (currentStep == null) break;

                            var index = currentStep.ParentModel.Steps.IndexOf(currentStep);
                            // The first step has no predecessor. Here return acts the same as
                            // break, because nothing follows the switch.
                            if (index == 0) return;

                            LDrawModel parentModel = currentStep.ParentModel;
                            var prevStep = parentModel.Steps[index - 1];
                            Ins_StepEditor.Current.CurrentStep = prevStep;
                            
                                

                            // Selection is cleared after changing step, so no bricks from the old
                            // step stay selected.
                            SelectionManager.Instance.clearSelection();
                            
                        }
                        else if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
                        {
                            // Page Design moves by the position of the current card in
                            // m_pageCardMetaList and selects the neighbour by simulating its
                            // click.
                            var index = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
                            if (index == 0) return;
                            Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[index - 1]);
                        }
                    }


                    
                   
                    break;
                }
            case KeyboardShortcutItemT.StepEditor_nextStep:
                {
                    if (InstructionModeUIManager.Current != null)
                    {
                        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                        {
                            var currentStep = Ins_StepEditor.Current.CurrentStep;
                            if (currentStep == null) break;
                            var index = currentStep.ParentModel.Steps.IndexOf(currentStep);
                            // At the last index (Count - 1) there is no next step, so nothing
                            // changes.
                            if (index == currentStep.ParentModel.Steps.Count -1) return;
                            LDrawModel parentModel = currentStep.ParentModel;
                            var nextStep = parentModel.Steps[index + 1];
                            Ins_StepEditor.Current.CurrentStep = nextStep;
                            

                            SelectionManager.Instance.clearSelection();
                        }
                        else if(InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
                        {
                            var index = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
                            if (index == Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count -1) return;
                            Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[index + 1]);
                        }
                    } 



                   
                    break;
                }
            // Asks for the current step to move one index earlier: a step at index 3 targets index
            // 2.
            case KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToPreviousStep:
                {
                    if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        var steps = Ins_StepEditor.Current.CurrentStep.ParentModel.Steps;
                        Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, steps.IndexOf(Ins_StepEditor.Current.CurrentStep) - 1);
                    }
                    break;
                }
            case KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToNextStep:
                {
                    if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        var steps = Ins_StepEditor.Current.CurrentStep.ParentModel.Steps;
                        Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1);
                    }
                    break;
                }
            case KeyboardShortcutItemT.stepEditor_MoveToFirstStep:
                {
                    if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        // Target index 0 is the front of the model's step list.
                        Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, 0);
                        
                    }
                    break;
                }
            case KeyboardShortcutItemT.stepEditor_MoveToLastStep:
                {
                    if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        // Passes Steps.Count, one past the last index (5 for five steps), as the
                        // target position.
                        Ins_StepEditor_StepCardItem.HandleMoveStepTo(Ins_StepEditor.Current.CurrentStep, Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.Count);
                        
                    }
                    break;
                }
            // The FromUI and Alt variants call the same viewport UI moves and differ only in the
            // flag passed: false here, true for Alt.
            case KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToPreviousStep_FromUI:
                {
                    if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(false);
                    }
                    break;
                }
            case KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToNextStep_FromUI:
                {
                    if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(false);
                    }
                    break;
                }
            case KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToPreviousStep_Alt:
                {
                    if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(true);
                    }
                    break;
                }
            case KeyboardShortcutItemT.stepEditor_MoveSelectedBricksToNextStep_Alt:
                {
                    if (Ins_StepEditor.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(true);
                    }
                    break;
                }
            case KeyboardShortcutItemT.View_TggleBriefingPanel:
                {
                    // Unlike most cases, the View and Arrange cases do not check
                    // Ins_MenuHandler.Current for null first.
                    Ins_MenuHandler.Current.HandleToggleNavigatorPanel();
                    break;
                }
            case KeyboardShortcutItemT.View_TggleInspectorPanel:
                {
                    Ins_MenuHandler.Current.HandleToggleInspectorPanel();
                    break;
                }
            // The Arrange commands run the same path as the menu, selected by the menu item's
            // label text.
            case KeyboardShortcutItemT.Arrange_BringForward:
                {
                    Ins_MenuHandler.Current.handleMenuSelection("Bring Forward");
                    break;
                }
            case KeyboardShortcutItemT.Arrange_BringtoFront:
                {
                    Ins_MenuHandler.Current.handleMenuSelection("Bring to Front");
                    break;
                }
            case KeyboardShortcutItemT.Arrange_SendBackward:
                {
                    Ins_MenuHandler.Current.handleMenuSelection("Send Backward");
                    break;
                }
            case KeyboardShortcutItemT.Arrange_SendtoBack:
                {
                    Ins_MenuHandler.Current.handleMenuSelection("Send to Back");
                    break;
                }
            // These cases only write the selection mode preference. HandleSelectionTool_Cycle also
            // switches the tool mode.
            case KeyboardShortcutItemT.SelectionToolbox_SelectTool_Default:
                {
                    Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.Default;
                    break;
                }
            case KeyboardShortcutItemT.SelectionToolbox_SelectTool_Color:
                {
                    Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.Color;
                    break;
                }
            case KeyboardShortcutItemT.SelectionToolbox_SelectTool_Type:
                {
                    Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.Type;
                    break;
                }
            case KeyboardShortcutItemT.SelectionToolbox_SelectTool_ColorAndType:
                {
                    Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.ColorNType;
                    break;
                }
            case KeyboardShortcutItemT.selectionToolbox_SelectTool_Connected:
                {
                    Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.Connected;
                    break;
                }

			case KeyboardShortcutItemT.SelectionToolbox_SelectTool_Cycle:
				{
					HandleSelectionTool_Cycle();
					break;
				}
            default:
                {
                    break;
                }
        }
    }

	/// <summary>
	/// Steps the selection mode one place with wraparound. Connected is 4, so 4 + 1 = 5 and 5 % 5 =
	/// 0, which is Default. This relies on the enum values being 0 to 4 in the listed order.
	/// </summary>
	private void HandleSelectionTool_Cycle()
	{
		// Cycle through the modes: default -> color -> type -> color and type -> connected
		int currentMode = (int)Preferences.Instance.BLStudioConfig.Ins_SelectionMode;
		currentMode++;
		currentMode %= 5; // 5 is the number of modes
		Preferences.Instance.BLStudioConfig.Ins_SelectionMode = (SelectionModeType)currentMode;
		// Also switches to the Select tool, so cycling a selection mode takes effect even when
		// another tool was active.
		Preferences.Instance.BLStudioConfig.ToolMode = ToolModeT.Select;
	}

    /// <summary>
    /// Bound through etc_Esc. It only clears the selection.
    /// </summary>
    public void HandleEscape()
    {
        SelectionManager.Instance.clearSelection();
    }

    private void HandleUnSupportedShortcut(KeyCode keycode)
    {
    }
    #endregion

    /// <summary>
    /// Clears the static instance so callers do not reach a destroyed manager.
    /// </summary>
    void OnDestroy()
    {
        current = null;
        
    }
    public delegate void OverwriteNotoficationDelegate(KeyboardShortcutItemT command, string shortcut, KeyboardShortcutItemT oldCommand);
    public static OverwriteNotoficationDelegate onShortcutOverwrited;
	/// <summary>
	/// Stays null until Start has built the maps, so other code reading it during the same start-up
	/// pass may still see null.
	/// </summary>
	public static Ins_KeyboardShortCutManager current;

    /// <summary>
    /// initDictionary runs before current is published, so anyone reading current finds a filled
    /// map.
    /// </summary>
    void Start()
    {
        initDictionary();
        current = this;
    }

    enum FaceTypeT
    {
        plane,
        stud,
        hole
    }

    void testScript()
    {
        FaceTypeT[] shape = new FaceTypeT[6];

        shape[0] = FaceTypeT.hole;
        shape[1] = FaceTypeT.hole;
        shape[2] = FaceTypeT.hole;
        shape[3] = FaceTypeT.hole;
        shape[4] = FaceTypeT.hole;
        shape[5] = FaceTypeT.hole;


        addBrick(shape, Vector3.zero);
    }

    void addBrick(FaceTypeT[] shape, Vector3 pos)
    {
        for(int i =0; i< shape.Length; i++)
        {
            LDrawPart part = new LDrawPart();
            
            switch(shape[i])
            {
                case FaceTypeT.hole:
                    part.PartName = "holeface.dat";
                    break;
                case FaceTypeT.stud:
                    part.PartName = "studface.dat";
                    break;
                case FaceTypeT.plane:
                    part.PartName = "planeface.dat";
                    break;
            }
            part.Model = ModelLibrary.Instance.GetModelForFileName(part.PartName);

            switch (i)
            {
                case 0:
                    part.Position = pos + new Vector3(0, -20, 0);
                    break;
                case 1:
                    part.Position = pos + new Vector3(0, -10, 10);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(-90, 0, 0), Vector3.one);
                    break;
                case 2:
                    part.Position = pos + new Vector3(-10, -10, 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0, 0, -90), Vector3.one);
                    break;
                case 3:
                    part.Position = pos + new Vector3(0, -10, -10);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(90, 0, 0), Vector3.one);
                    break;
                case 4:
                    part.Position = pos + new Vector3(10, -10, 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0, 0, 90), Vector3.one);
                    break;
                case 5:
                    part.Position = pos + new Vector3(0, -0, 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0, 0, 180), Vector3.one);
                    break;
                
            }

            part.ColorCode = 2;


            BLStudio.Instance.addBrick(part);
            
        }
        
    }

    /// <summary>
    /// Zenject method injection stores the four services. They must be in place before Start calls
    /// initDictionary.
    /// </summary>
    [Inject]
    public void Init(SignalBus signalBus, Ins_PageDesignZoomController insPageDesignZoomController, IKeyboardShortcutsMapService keyboardShortcutsMapService, IViewStack viewStack)
    {
        _signalBus = signalBus;
        _insPageDesignZoomController = insPageDesignZoomController;
        _keyboardShortcutsMapService = keyboardShortcutsMapService;
        _viewStack = viewStack;
    }
}
