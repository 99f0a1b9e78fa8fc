/*
 * Drives the Select tool button on the instruction toolbar. It switches the tool mode to Select on
 * a click and picks a selection mode from its popup list. Its icon and pressed look are rebuilt by
 * updateIcon from two preference values, Ins_SelectionMode and ToolMode, whenever either one
 * raises its change event. Start must run getComponents before initEventHandler, because the popup
 * list root has to be fetched before it can be subscribed to.
 */
using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

public class Ins_ToolBar_Select : MonoBehaviour
{
    /// <summary>
    /// Looked up in getComponents. isPressed records whether the last state set was Pressed, so
    /// hover cannot overwrite the pressed look.
    /// </summary>
    private SBButton button;
    private bool isPressed;
    private SBPopupListRoot popUpListRoot;
    public UISprite targetIcon;


    /// <summary>
    /// Every look change goes through here so the button's visual state and isPressed stay in step.
    /// </summary>
    public void SetState(SBButtonColor.State state, bool immediate)
    {
        button.SetState(state, immediate);

        if (state == SBButtonColor.State.Pressed)
        {
            isPressed = true;
            return;
        }

        isPressed = false;
    }

    private void OnHover(bool isOver)
    {
        if (isPressed == false)
        {
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// The parameter hides the field of the same name. Pressing only changes the look, and the tool
    /// switches on release, and only if the touch is still over this button.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
            return;
        }

        if (UICamera.currentTouch.current == gameObject)
        {
            Preferences.Instance.BLStudioConfig.ToolMode = ToolModeT.Select;
        }
    }

    /// <summary>
    /// Resets the pressed look from ToolMode, so the button shows Normal again when another tool
    /// becomes active.
    /// </summary>
    private void updateIcon()
    {
        switch (Preferences.Instance.BLStudioConfig.Ins_SelectionMode)
        {
            case SelectionModeType.Default:
                targetIcon.spriteName = "select-14px";
                break;
            case SelectionModeType.Color:
                targetIcon.spriteName = "select-color-14px";
                break;
            case SelectionModeType.ColorNType:
                targetIcon.spriteName = "select-type-color-14px";
                break;
            case SelectionModeType.Connected:
                targetIcon.spriteName = "select-connected-14px";
                break;
            case SelectionModeType.Type:
                targetIcon.spriteName = "select-type-14px";
                break;
        }

        // Because SetState records Pressed here, hover stays ignored while Select is the active
        // tool.
        if (Preferences.Instance.BLStudioConfig.ToolMode == ToolModeT.Select)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            SetState(SBButtonColor.State.Normal, false);
        }
    }

    private void updateCursor()
    {
        if (MouseCursorManager.Current != null)
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    private void HandleOnChangedToolMode(ToolModeT changedToolMode)
    {
        updateIcon();
        updateCursor();
    }

    private void HandleOnChangedSelectionMode()
    {
        updateIcon();
        updateCursor();
    }

    private void initEventHandler()
    {
        Preferences.Instance.BLStudioConfig.onChangedInsSelectionMode += HandleOnChangedSelectionMode;
        Preferences.Instance.BLStudioConfig.onChangedToolMode += HandleOnChangedToolMode;
        popUpListRoot.onSelectMenuItem += onSelectMenuItem;
    }

    /// <summary>
    /// Items are matched by OriginalText, so renaming a popup entry breaks its match. An unknown
    /// text does nothing.
    /// </summary>
    private void onSelectMenuItem(SBMenuItem menuItem)
    {
        if (menuItem.OriginalText.Equals("Default Select"))
        {
            Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.Default;
        }
        else if (menuItem.OriginalText.Equals("By Color"))
        {
            Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.Color;
        }
        else if (menuItem.OriginalText.Equals("By Type"))
        {
            Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.Type;
        }
        else if (menuItem.OriginalText.Equals("By Type and Color"))
        {
            Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.ColorNType;
        }
        else if (menuItem.OriginalText.Equals("By Connected"))
        {
            Preferences.Instance.BLStudioConfig.Ins_SelectionMode = SelectionModeType.Connected;
        }
        else if (menuItem.OriginalText.Equals("Invert Selection"))
        {
            // MenuHandler.Current is preferred when present, and otherwise Ins_MenuHandler.Current
            // handles the inversion.
            if (MenuHandler.Current != null)
            {
                MenuHandler.Current.InvertSelection();
            }
            else
            {
                Ins_MenuHandler.Current.InvertSelection();
            }
        }
    }

    private void getComponents()
    {
        button = GetComponent<SBButton>();
        popUpListRoot = GetComponent<SBPopupListRoot>();
    }

    /// <summary>
    /// Only the preference events are detached here, because those belong to the shared Preferences
    /// instance.
    /// </summary>
    private void OnDestroy()
    {
        Preferences.Instance.BLStudioConfig.onChangedInsSelectionMode -= HandleOnChangedSelectionMode;
        Preferences.Instance.BLStudioConfig.onChangedToolMode -= HandleOnChangedToolMode;
        
    }

    // Use this for initialization
    void Start()
    {
        getComponents();

        initEventHandler();

        updateIcon();
    }

    /// <summary>
    /// Shows the description and shortcut for the current selection mode. Nothing here handles
    /// hiding the tooltip.
    /// </summary>
    private void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            switch (Preferences.Instance.BLStudioConfig.Ins_SelectionMode)
            {
                case SelectionModeType.Default:
                    TooltipService.Instance.ShowTooltip("Select and move parts", KeyboardShortcutItemT.Ins_SelectNormal,
                        ExternalLinkKeyEnum.None);
                    break;
                case SelectionModeType.Color:
                    TooltipService.Instance.ShowTooltip("Select parts of same color", KeyboardShortcutItemT.Ins_SelectColor,
                        ExternalLinkKeyEnum.None);
                    break;
                case SelectionModeType.Type:
                    TooltipService.Instance.ShowTooltip("Select parts of same type", KeyboardShortcutItemT.Ins_SelectType,
                        ExternalLinkKeyEnum.None);
                    break;
                case SelectionModeType.ColorNType:
                    TooltipService.Instance.ShowTooltip("Select parts of same type and color", KeyboardShortcutItemT.Ins_SelectTypeColor,
                        ExternalLinkKeyEnum.None);
                    break;
                case SelectionModeType.Connected:
                    TooltipService.Instance.ShowTooltip("Select parts that are connected",
                        KeyboardShortcutItemT.Ins_SelectConnected, ExternalLinkKeyEnum.None);
                    break;
            }
        }
    }
}
