// The widget-kit prefabs the code loads through Resources ("UI Elements/..."), built as the editor saved them:
// the named children each screen looks up, their widgets, and the serialized fields set. Also the UI root with
// the overlay panels that a scene holds for dialogs to open on.
using System;
using System.Reflection;
using UnityEngine;

namespace Studio.Host
{
    public static class NguiPrefabs
    {
        public static void Register()
        {
            // Each entry pairs a Resources path with a builder that fills the given root object.
            // The names of the children are the ones the screens look up, so renaming one here
            // breaks that lookup.
            Resources.RegisterPrefab("UI Elements/TextInputWindow", root =>
            {
                // The error label starts disabled, and the window's private inputText field is
                // wired to the input by name through SetField.
                var panel = Window(root, "PopUpDialog");
                var error = Child(panel, "ErrorMsg").AddComponent<UILabel>();
                error.enabled = false;
                Child(panel, "Label").AddComponent<UILabel>();
                var input = Child(panel, "textInputField").AddComponent<UIInput>();
                Child(panel, "Okay").AddComponent<UIButton>();
                SetField(root.AddComponent<TextInputWindow>(), "inputText", input);
            });
            Resources.RegisterPrefab("UI Elements/TryAgainWindow", root =>
            {
                var panel = Window(root, "PopUpMessage");
                Child(panel, "Msg").AddComponent<UILabel>();
                Child(panel, "TryAgain").AddComponent<UIButton>();
                Child(panel, "Cancel").AddComponent<UIButton>();
                root.AddComponent<TryAgainWindow>();
            });
            Resources.RegisterPrefab("UI Elements/UploadToMyModelsDialog", root =>
            {
                // Window adds the UIWidget and UIDragObject to root and the Title/Close listener
                // under the panel. The GetComponent and Find calls below depend on it running
                // first, and would get null otherwise.
                var panel = Window(root, "PopUpDialog");
                var dialog = root.AddComponent<UploadToMyModelsDialog>();
                SetField(dialog, "_widgetMain", root.GetComponent<UIWidget>());
                SetField(dialog, "_uidragObject", root.GetComponent<UIDragObject>());
                SetField(dialog, "_eventListenerClose", panel.Find("Title").Find("Close").GetComponent<UIEventListener>());
                SetField(dialog, "_nameTextInput", Child(panel, "NameInput").AddComponent<UIInput>());
                // Button creates the child and its label, and the Find on the next line reads back
                // that child's UIButton, so the two names must stay equal.
                Button(panel, "Upload", "Upload");
                SetField(dialog, "_uploadButton", panel.Find("Upload").GetComponent<UIButton>());
                Button(panel, "Cancel", "Cancel");
                SetField(dialog, "_cancelButton", panel.Find("Cancel").GetComponent<UIButton>());
            });
            Resources.RegisterPrefab("UI Elements/UploadToMyBaseplateMessage", root =>
            {
                var panel = Window(root, "PopUpDialog");
                Child(panel, "Msg").AddComponent<UILabel>();
                Button(panel, "Okay", "Go to view");
                root.AddComponent<UploadToMyModelsMessage>();
            });
            // MessageWindow returns the "Msg" label, so the overflow setting here, and the text of
            // the survey invitation below, apply to the message and not to a button.
            Resources.RegisterPrefab("UI Elements/UpdateCancelWindow", root =>
                MessageWindow<UpdateCancelWindow>(root, "Not now", "Update now").overflowMethod = UILabel.Overflow.ClampContent);
            Resources.RegisterPrefab("UI Elements/OkayWindow", root => MessageWindow<OkayWindow>(root, "Okay"));
            Resources.RegisterPrefab("UI Elements/YesNoWindow", root => MessageWindow<YesNoWindow>(root, "Yes", "No"));
            Resources.RegisterPrefab("UI Elements/SaveNoCancelMessageDialog", root =>
                MessageWindow<SaveNoCancelMessageDialog>(root, "Save", "Don't Save", "Cancel"));
            Resources.RegisterPrefab("UI Elements/NPSSurveyInvitationWindow", root =>
                MessageWindow<NPSSurveyInvitationWindow>(root, "Yes", "No").text = "Would you take a short survey about the program?");
            // The colour picker: the colour as text (#RRGGBB or a colour name), Okay and Cancel.
            Resources.RegisterPrefab("UI Elements/ColorPickerDialog", root =>
            {
                // The colour picker's input and two buttons sit directly under the panel; no field
                // is wired here, so the component must find them itself.
                var panel = Window(root, "PopUpMessage");
                Child(panel, "ColorInput").AddComponent<UIInput>();
                Button(panel, "Okay", "Okay");
                Button(panel, "Cancel", "Cancel");
                root.AddComponent<ColorPickerDialog>();
            });
            Resources.RegisterPrefab("UI Elements/PopUpList/MenuItem_Style1", root =>
            {
                // A fixed height of 24 gives every menu item the same row height in the list.
                root.AddComponent<UIWidget>().height = 24;
                Child(root.transform, "name").AddComponent<UILabel>();
                Child(root.transform, "icon").AddComponent<UISprite>();
                Child(root.transform, "indicator").AddComponent<UISprite>();
                root.AddComponent<SBMenuItem_Style1>();
            });
            // The currency list that the preferences window's currency button opens.
            Resources.RegisterPrefab("UI Elements/PopUpList/CurrencyPopUp", root =>
            {
                PopUpList(root);
                root.AddComponent<Currency_Popup>();
            });
            // The render window's camera preset list; each item has a check mark and a trash button.
            Resources.RegisterPrefab("UI Elements/PopUpList/RenderCameraConfigPopUp", root =>
            {
                PopUpList(root);
                // The item template is a separate object, not a child of root. It reaches the
                // popup only through m_menuItemPrefab, together with its name label, check sprite
                // and trash button.
                var item = new GameObject("MenuItem_Style");
                item.AddComponent<UIWidget>().height = 24;
                Child(item.transform, "name").AddComponent<UILabel>();
                Child(item.transform, "check").AddComponent<UISprite>();
                var style = item.AddComponent<Ins_MenuItem_Style>();
                style.m_Button_Trash = Child(item.transform, "trash").AddComponent<UIButton>();
                root.AddComponent<RenderImage_CameraConfig_PopUp>().m_menuItemPrefab = item;
            });
            // One sub-model's line in the several-sub-models selection panel.
            Resources.RegisterPrefab("UI Elements/BrickInfo/ModelInfoItem", root =>
            {
                root.AddComponent<UIWidget>();
                Child(root.transform, "LabelForSubmodelName").AddComponent<UILabel>();
            });
            // The recent-parts window: its frame, the cells' panel (three by two cells) with the grid, the close
            // button and the three resize handles.
            Resources.RegisterPrefab("Widgets/RecentWidget", root =>
            {
                // The frame's 262 by 222 match RecentWidgetConfig's default Width and Height.
                var frame = root.AddComponent<UIWidget>();
                frame.width = 262;
                frame.height = 222;
                var panel = Child(root.transform, "Panel").transform;
                var widget = root.AddComponent<RecentWidget>();
                widget.m_CloseListener = Child(panel, "Close").AddComponent<UIEventListener>();
                widget.m_ContainerPanel = Child(panel, "Container").AddComponent<UIPanel>();
                // With 80-unit cells, the 240 by 160 container holds 240/80 = 3 columns and 160/80
                // = 2 rows. The remaining 22 by 62 of the frame is left for the border and title.
                widget.m_ContainerPanel.width = 240;
                widget.m_ContainerPanel.height = 160;
                widget.m_Grid = Child(widget.m_ContainerPanel.transform, "Grid").AddComponent<UIGrid>();
                widget.m_Grid.cellWidth = widget.m_Grid.cellHeight = 80;
                // The three handles are built alike by Resizer. The widget keeps one reference per
                // direction: corner, vertical and horizontal.
                widget.m_resizeCorner = Resizer(panel, "ResizeCorner");
                widget.m_resizeVertical = Resizer(panel, "ResizeVertical");
                widget.m_resizeHorizontal = Resizer(panel, "ResizeHorizontal");
            });
            // One cell of the recent-parts window: the part's thumbnail, dragged into the view, with its pin button.
            Resources.RegisterPrefab("Texture_Recent", root =>
            {
                root.AddComponent<UITexture>();
                root.AddComponent<DragDropBrick>();
                // The pin carries a sprite, an event listener and an SBButton, and the cell's
                // BrickTexture_Recent holds the SBButton as its pin button.
                var pin = Child(root.transform, "Pin");
                pin.AddComponent<UISprite>();
                pin.AddComponent<UIEventListener>();
                root.AddComponent<BrickTexture_Recent>().m_PinButton = pin.AddComponent<SBButton>();
            });
            // The design programme's invitation: learn more, start my build, don't show again (a check box) and close.
            Resources.RegisterPrefab("ADP/ADPWindow", root =>
            {
                var panel = Window(root, "PopUpMessage");
                Button(panel, "LearnMore", "Learn more");
                Button(panel, "StartMyBuild", "Start my build");
                var window = root.AddComponent<ADPWindow>();
                window.m_Button_LearnMore = panel.Find("LearnMore").GetComponent<UIButton>();
                window.m_Button_StartMyBuild = panel.Find("StartMyBuild").GetComponent<UIButton>();
                window.m_Button_DontShowAgain = Child(panel, "DontShowAgain").AddComponent<SBButton>();
                // The Close object that Window made already has a UIEventListener; an SBButton is
                // added on top of it here, unlike the DontShowAgain box, which is a new child.
                window.m_Button_Close = panel.Find("Title").Find("Close").gameObject.AddComponent<SBButton>();
            });
            Resources.RegisterPrefab("UI Elements/ProgressCircular", root =>
            {
                // The progress circle skips Window: it gets no panel, widget, drag or title bar,
                // only the popup-message tag and a label.
                root.tag = "PopUpMessage";
                Child(root.transform, "Label").AddComponent<UILabel>();
                root.AddComponent<ProgressCircular>();
            });
        }

        /// <summary>
        /// The scene's UI root: a root panel with the overlay panels (and the overlay's shadow) that dialogs open on.
        /// </summary>
        public static GameObject ComposeUIRoot()
        {
            // The root panel takes the screen's size at the moment this runs.
            var uiRoot = new GameObject("UI Root");
            uiRoot.AddComponent<UIRoot>();
            var rootPanel = uiRoot.AddComponent<UIPanel>();
            rootPanel.width = Screen.width;
            rootPanel.height = Screen.height;
            // LogInDialog.Instantiate finds this panel by the name "PanelForOverlay", so the name
            // must stay as it is.
            var overlay = Child(uiRoot.transform, "PanelForOverlay");
            overlay.AddComponent<UIPanel>().depth = 100;
            overlay.AddComponent<PanelForOverlay>();
            // The overlay's shadow is created inactive, so nothing darkens the screen until
            // something turns it on.
            Child(overlay.transform, "Shadow").SetActive(false);
            // At depth 101, the second overlay panel draws above the first one, which has depth
            // 100.
            Child(uiRoot.transform, "PanelForOverlayDepth1").AddComponent<UIPanel>().depth = 101;
            return uiRoot;
        }

        // A popup list: its scroll view with the flow layout first, then its background and border.
        private static void PopUpList(GameObject root)
        {
            // The popup-dialog tag and a fixed width of 180 come first, then the children. The
            // flow layout sits inside the scroll view, and the background and border are added
            // after it as siblings of the scroll view.
            root.tag = "PopUpDialog";
            root.AddComponent<SBPopUpList>().mWidth = 180;
            var scrollView = Child(root.transform, "Scroll View");
            scrollView.AddComponent<UIPanel>();
            scrollView.AddComponent<UIScrollView>();
            Child(scrollView.transform, "FlowLayout").AddComponent<UIFlow>();
            Child(root.transform, "background").AddComponent<UISprite>();
            Child(root.transform, "border").AddComponent<UISprite>();
        }

        // A draggable window: the root widget, its "Panel" with the title bar (label and close button).
        private static Transform Window(GameObject root, string tag)
        {
            // The tag passed in ("PopUpDialog" or "PopUpMessage") is set on the root. Each window
            // starts at 400 by 160 and can be dragged through UIDragObject.
            root.tag = tag;
            root.AddComponent<UIPanel>();
            var widget = root.AddComponent<UIWidget>();
            widget.width = 400;
            widget.height = 160;
            root.AddComponent<UIDragObject>();
            // The method returns "Panel" rather than root. Callers add their own content under it,
            // beside the "Title" bar that holds the label and close listener.
            var panel = Child(root.transform, "Panel").transform;
            var title = Child(panel, "Title").transform;
            Child(title, "Label").AddComponent<UILabel>();
            Child(title, "Close").AddComponent<UIEventListener>();
            return panel;
        }

        // A message window: the window, its message label ("Msg"), a button a name (labelled with its name) and its behaviour.
        private static UILabel MessageWindow<T>(GameObject root, params string[] buttons) where T : Component
        {
            var panel = Window(root, "PopUpMessage");
            var message = Child(panel, "Msg").AddComponent<UILabel>();
            // Each button gets the same string as its object name and its label text. For example,
            // "Don't Save" is both the name the code looks up and the text shown.
            foreach (var name in buttons)
            {
                Button(panel, name, name);
            }

            // The behaviour is added after all children exist.
            root.AddComponent<T>();
            return message;
        }

        private static UIDragResize Resizer(Transform parent, string name)
        {
            var handle = Child(parent, name);
            // The listener is added before UIDragResize, and only the UIDragResize is returned for
            // the widget to store.
            handle.AddComponent<UIEventListener>();
            return handle.AddComponent<UIDragResize>();
        }

        private static void Button(Transform parent, string name, string text)
        {
            var button = Child(parent, name);
            button.AddComponent<UIButton>();
            // The visible text sits on a "Label" child, not on the button object, so a lookup by
            // name finds the button and not its label.
            Child(button.transform, "Label").AddComponent<UILabel>().text = text;
        }

        private static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the new child keeps its default local position,
            // rotation and scale relative to the parent instead of keeping its world placement.
            go.transform.SetParent(parent, false);
            return go;
        }

        private static void SetField(object target, string name, object value)
        {
            // The lookup covers public and non-public instance fields on the runtime type, but not
            // private fields declared in a base class. A name that is not found makes GetField
            // return null, and SetValue then throws a NullReferenceException.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
