/*
 * Mirrors the app's state into a native macOS menu bar reached through the MenuBar plugin and
 * turns menu picks into app actions. Each frame, Update drains the plugin's queue of pending
 * commands, sends each one to handleCommand, and then refreshes item states. Undo/redo and
 * recent-file changes arrive through events subscribed in Start. Selection changes only raise a
 * flag, which the next Update consumes. Every item is addressed by its label string, so the labels
 * used here must match the ones the plugin builds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Script.Services;
using Studio.Application.Services;
using Studio.DataModel;
using UnityEngine;
using Zenject;

public class Ins_MenubarForMac : MonoBehaviour
{

    [DllImport("MenuBar")]
    private static extern void initMenuBarForIns();

    [DllImport("MenuBar")]
    private static extern void initMenuBarForBuild();

    [DllImport("MenuBar")]
    private static extern int getCommandSize();

    [DllImport("MenuBar")]
    private static extern IntPtr getCommand();

    [DllImport("MenuBar")]
    private static extern void removeCommand();

    [DllImport("MenuBar")]
    private static extern bool isInitialized();

    [DllImport("MenuBar")]
    private static extern void enable(string target);

    [DllImport("MenuBar")]
    private static extern void enableAction(string target);

    [DllImport("MenuBar")]
    private static extern void disable(string target);

    [DllImport("MenuBar")]
    private static extern void disableAction(string target);

    [DllImport("MenuBar")]
    private static extern void setCheck(string target, bool state);

    [DllImport("MenuBar")]
    private static extern void setName(string target, string newName);

    [DllImport("MenuBar")]
    private static extern void addMenuItem(string target, string newMenuItemName, bool isRegisterToMap);

    [DllImport("MenuBar")]
    private static extern void addSeparator(string target);

    [DllImport("MenuBar")]
    private static extern void clearSubMenu(string target);

    [DllImport("MenuBar")]
    private static extern void setVersion(string target);
    
    /// <summary>
    /// Change full screen label
    /// <para/>
    /// true: Exit Full Screen
    /// <para/>
    /// false: Enter Full Screen
    /// </summary>
    private void ChangeFullScreenLabel(bool isFullScreen)
    {
        string labelName = "Enter Full Screen";
        string defaultLabelName = labelName;
        string newLabelName = "Exit Full Screen";

        if (isFullScreen)
        {
            setName(labelName, newLabelName);
        }
        else
        {
            // Change back as original label name
            setName(labelName, defaultLabelName);
        }
    }

    private void Update()
    {
        if (Application.isEditor)
        {
            return;
        }
        if (Application.platform != RuntimePlatform.OSXPlayer)
        {
            return;
        }
        
        // getCommandSize is read again after each pass, so commands queued while one is being
        // handled are also processed in this frame. PtrToStringAnsi copies the text into a managed
        // string before removeCommand is called.
        for (int i = getCommandSize(); i > 0; i = getCommandSize())
        {
            IntPtr pString = getCommand();
            string command = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pString);
            removeCommand();
            handleCommand(command);
        }

        // Several selection events in one frame lead to a single refresh here.
        if (isNeedToUpdateMenuBySeletionState)
        {
            isNeedToUpdateMenuBySeletionState = false;
            updateMenuItemBySelectionState();
        }
        // Runs every frame on the macOS player, so each state it sets follows the current state
        // with at most one frame of delay.
        updateMenuItemGeneral();
    }

    private void handleCommand(string command)
    {
        if (command == null)
        {
            return;
        }


        // Massage needs to focus on main window
        if (UICamera.filterEventNotifyByTag.Count > 0)
        {
            return;
        }

        // Only commands with exactly three colon-separated parts and the verb "Select" are
        // handled, and the third part is ignored. The middle part is a newline-separated path to
        // the item.
        var inputs = command.Split(':');
        if (inputs.Length != 3)
        {
            return;
        }

        if (!inputs[0].Equals("Select"))
        {
            return;
        }

        var menuAndMenuItemName = inputs[1].Split('\n');
        // A path such as "X\nOpen Recent\nClear Recent List" has "Open Recent" as its
        // second-to-last element. Its last element is either the clear entry or a model path to
        // open.
        if (menuAndMenuItemName.Length > 1 && menuAndMenuItemName[menuAndMenuItemName.Length - 2].Equals("Open Recent"))
        {
            RecentlyOpenedModels recentlyOpenedModelsRef = Preferences.Instance.RecentlyOpenedModels;
            string path = menuAndMenuItemName[menuAndMenuItemName.Length - 1];
            if (path.Equals("Clear Recent List"))
            {
                recentlyOpenedModelsRef.Clear();
            }
            else
            {
                BLStudioWrapper.Instance.openModelByPath(path, false);
            }

            return;
        }

        // Every other item is dispatched by its leaf label alone, so two items with the same label
        // in different menus reach the same handler.
        string menuItemName = menuAndMenuItemName[menuAndMenuItemName.Length - 1];

        if (Ins_MenuHandler.Current != null)
        {
            Ins_MenuHandler.Current.handleMenuSelection(menuItemName, null, true);
        }
    }

    /// <summary>
    /// When logged in, the "Log in..." item is relabeled with the username but is still targeted by
    /// its original label. Because the Username lookup is null-conditional, it passes null when
    /// LoggedInUser is null.
    /// </summary>
    private void updateLoginState()
    {
        if (BffAccessTokenService.Instance.IsLoggedIn)
        {
            setName("Log in...", BffAccessTokenService.Instance.LoggedInUser?.Username);
            enable("Log Out");
            disableAction("Log in...");
            enable("Upload to My Baseplate...");
            enable("Build Together");
        }
        else
        {
            setName("Log in...", "Log in...");
            disable("Log Out");
            enableAction("Log in...");
            disable("Upload to My Baseplate...");
            disable("Build Together");
        }
    }

    private void updateOpenRecentMenu()
    {
        // Rebuilds the submenu from scratch on every change. Walking the list from the end puts
        // its last entry at the top of the menu.
        clearSubMenu("Open Recent");
        for (int i =
                Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1;
                i >= 0; i--)
        {
            string path = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList[i];
            addMenuItem("Open Recent", path, false);
        }

        // The separator is added only when at least one path is listed. "Clear Recent List" is
        // always added but disabled while the list is empty.
        if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count > 0)
        {
            addSeparator("Open Recent");
        }
        
        addMenuItem("Open Recent", "Clear Recent List", true);
        if (Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count == 0)
        {
            disable("Clear Recent List");
        }
    }

    private void updateMenuItemByUndoRedo()
    {
        if (UndoRedoManager.Instance.IsEmpty_Redo)
        {
            disable("Redo");
        }
        else
        {
            enable("Redo");
        }

        if (UndoRedoManager.Instance.IsEmpty_Undo)
        {
            disable("Undo");
        }
        else
        {
            enable("Undo");
        }
    }

    private void updateMenuItemGeneral()
    {
        // Paste is disabled while a text box has focus even when the clipboard manager has
        // content.
        if (CopyNPasteManager.Instance.IsEmpty)
        {
            disable("Paste");
        }
        else if (KeyboardShortCutManager.IsFocusInTextBox())
        {
            disable("Paste");
        }
        else
        {
            enable("Paste");
        }

        // The navigator and inspector toggles are active only in page design mode. Their labels
        // are still flipped below whatever the mode.
        if (InstructionModeUIManager.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
        {
            enable("Hide Navigator");
            enable("Hide Inspector");
        }
        else
        {
            disable("Hide Navigator");
            disable("Hide Inspector");
        }

        if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Navigator.Current.IsHide)
        {
            setName("Hide Navigator", "Show Navigator");
        }
        else
        {
            setName("Hide Navigator", "Hide Navigator");
        }

        if (Ins_PageDesign_Properties.current != null && Ins_PageDesign_Properties.current.IsHide)
        {
            setName("Hide Inspector", "Show Inspector");
        }
        else
        {
            setName("Hide Inspector", "Hide Inspector");
        }

        // _loadedFileService must have been injected through Init before this runs, otherwise this
        // line throws.
        LDrawFile file = _loadedFileService.LoadedFile;

        if (file != null && file.IsModified)
        {
            // Save changes are skipped until the native menu reports it is initialized.
            if (isInitialized())
            {
                enable("Save");
            }
        }
        else
        {
            if (isInitialized())
            {
                disable("Save");
            }
        }

        ChangeFullScreenLabel(Screen.fullScreen);
    }

    private void updateMenuItemBySelectionState()
    {
        if (Ins_PageDesign_PageView.Current == null)
        {
            return;
        }

        // Ordering commands need any selected component, so None disables all four of them.
        if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.None)
        {
            disable("Bring Forward");
            disable("Bring to Front");
            disable("Send Backward");
            disable("Send to Back");
        }
        else
        {
            enable("Bring Forward");
            enable("Bring to Front");
            enable("Send Backward");
            enable("Send to Back");
        }
        // Copy and Cut cover five component types. Delete below adds BOM to those five.
        if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
        {
            enable("Copy");
            enable("Cut");
        }
        else
        {
            disable("Copy");
            disable("Cut");
        }
        if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide
            || Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM)
        {
            enable("Delete");
        }
        else
        {
            disable("Delete");
        }
    }

    private bool isNeedToUpdateMenuBySeletionState = false;
    
    /// <summary>
    /// Only sets a flag, so the menu work happens in Update on the next frame.
    /// </summary>
    private void HandleSelectingComponentChanged()
    {
        // Should handle by manual, except Text Box. 
        isNeedToUpdateMenuBySeletionState = true;
    }

    private ILoadedFileService _loadedFileService;
    
    /// <summary>
    /// Called by Zenject method injection to supply the service that Save state is read from.
    /// </summary>
    [Inject]
    public void Init(ILoadedFileService loadedFileService)
    {
        _loadedFileService = loadedFileService;
    }

    // Use this for initialization
    void Start()
    {
        // On any other platform the plugin is never initialized and no events are subscribed.
        if (Application.platform != RuntimePlatform.OSXPlayer)
        {
            return;
        }
        initMenuBarForIns();
        Preferences.Instance.RecentlyOpenedModels.onChanged += updateOpenRecentMenu;

        UndoRedoManager.Instance.onChanged += updateMenuItemByUndoRedo;

        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleSelectingComponentChanged;
    }

    /// <summary>
    /// Detaches the handlers added in Start so the singletons stop calling into a destroyed
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        UndoRedoManager.Instance.onChanged -= updateMenuItemByUndoRedo;
        Preferences.Instance.RecentlyOpenedModels.onChanged -= updateOpenRecentMenu;
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleSelectingComponentChanged;
    }

}
