// The preferences window's prefab as the editor saved it: title bar (drag handle, close), OK, the tab bar and
// the appearance and shortcut pages with their serialized fields; and the shortcut page's row prefabs.
using System.Reflection;
using UnityEngine;

namespace Studio.Host
{
    /// <summary>
    /// Each prefab is registered under a resource path, with a callback that receives the root
    /// GameObject and adds components and named children to it.
    /// </summary>
    public static class PreferencesPrefabs
    {
        public static void Register()
        {
            Resources.RegisterPrefab("PreferencesWindow", root =>
            {
                root.tag = "PopUpDialog";
                var widget = root.AddComponent<UIWidget>();
                widget.width = 640;
                widget.height = 520;
                // The window component is added before the pages, because Appearance and Input
                // store it in their window fields.
                var window = root.AddComponent<PreferencesWindow>();
                var title = Child(root.transform, "Title");
                title.AddComponent<UIDragObject>();
                Child(title.transform, "CloseButton").AddComponent<UIButton>();
                var contents = Child(root.transform, "Contents").transform;
                Child(contents, "Okay").AddComponent<UIButton>();

                // The tab bar gets three SBButton children named General, Appearance and Input, in
                // that order. The three content pages are then assigned to the bar's own fields.
                var tabBar = Child(contents, "TabBar").AddComponent<PreferenceTabBar>();
                foreach (var name in new[] { "General", "Appearance", "Input" })
                {
                    Child(tabBar.transform, name).AddComponent<SBButton>();
                }

                // The general page is an empty child with no components; only the appearance and
                // input pages get scripts and wired fields.
                tabBar.GeneralContent = Child(contents, "GeneralContent");
                tabBar.AppearanceContent = Appearance(contents, window);
                tabBar.InputContent = Input(contents, window);
            });
            // The header row is just a 30-high widget, with no children or other components.
            Resources.RegisterPrefab("UI Elements/KeyboardShortcut/KeyboardShortcutHeaderItem", root =>
            {
                root.AddComponent<UIWidget>().height = 30;
            });
            Resources.RegisterPrefab("UI Elements/KeyboardShortcut/KeyboardShortCutFamilyItem", root =>
            {
                root.AddComponent<UIWidget>().height = 30;
                root.AddComponent<CollapsableWidget>();
                // Fields the code can reach, such as m_nameLabel here, are assigned directly; the
                // others go through SetField by name.
                var family = root.AddComponent<KeyboardShortCutFamilyItem>();
                family.m_nameLabel = Child(root.transform, "Name").AddComponent<UILabel>();
            });
            Resources.RegisterPrefab("UI Elements/KeyboardShortcut/KeyboardShortcutItem", root =>
            {
                root.AddComponent<UIWidget>().height = 24;
                var row = root.AddComponent<KeyboardShortcutItem>();
                row.m_commandLabel = Child(root.transform, "Command").AddComponent<UILabel>();
                row.m_keyStringLabel = Child(root.transform, "KeyString").AddComponent<UILabel>();
            });
        }

        /// <summary>
        /// Builds the appearance page under contents and fills Preference_Appearance's fields by
        /// name through SetField, then returns the page so the tab bar can hold it.
        /// </summary>
        private static GameObject Appearance(Transform contents, PreferencesWindow window)
        {
            var page = Child(contents, "AppearanceContent");
            var appearance = page.AddComponent<Preference_Appearance>();
            var background = Child(page.transform, "BackgroundColor");
            // One child carries both the listener and the sprite, and each is stored in its own
            // field.
            SetField(appearance, "_backgroundColorEventListener", background.AddComponent<UIEventListener>());
            SetField(appearance, "_backgroundColorSprite", background.AddComponent<UISprite>());
            // Each name yields a child named after the field without its leading underscore,
            // holding an SBButton. For example, "_duplexGroundCheckBox" gives the child
            // "duplexGroundCheckBox".
            foreach (var field in new[]
                     {
                         "_buildingPaletteHorizontalLayoutButton", "_buildingPaletteVerticalLayoutButton", "_duplexGroundCheckBox",
                         "_gizmoSizeDefaultButton", "_gizmoSizeLargeButton", "_maxFrameRate30RadioButton", "_maxFrameRate60RadioButton",
                         "_outlineEdgeCheckBox", "_showOriginIndicatorToggle"
                     })
            {
                SetField(appearance, field, Child(page.transform, field.TrimStart('_')).AddComponent<SBButton>());
            }

            // These three children use short names of their own, not the field names.
            SetField(appearance, "_gizmoSizeMoveToolPreview", Child(page.transform, "MoveToolPreview").AddComponent<UITexture>());
            SetField(appearance, "_gizmoSizeRotationToolPreview", Child(page.transform, "RotationToolPreview").AddComponent<UITexture>());
            SetField(appearance, "_renderingQualitySlider", Child(page.transform, "RenderingQuality").AddComponent<UIScrollBar>());
            SetField(appearance, "_preferencesWindow", window);
            return page;
        }

        /// <summary>
        /// Wires Preferences_Input in mixed fashion: preferencesWindow through SetField, and the m_
        /// fields directly.
        /// </summary>
        private static GameObject Input(Transform contents, PreferencesWindow window)
        {
            var page = Child(contents, "InputContent");
            var input = page.AddComponent<Preferences_Input>();
            SetField(input, "preferencesWindow", window);
            var warning = Child(page.transform, "Warning");
            input.m_warningLabel = warning.AddComponent<UILabel>();
            var clickable = Child(warning.transform, "ClickableArea");
            input.m_clickableAreaSpriteOnWarningMsg = clickable.AddComponent<UISprite>();
            input.m_clickableAreaEventListenerOnWarningMsg = clickable.AddComponent<UIEventListener>();
            input.m_messageLabel = Child(page.transform, "Message").AddComponent<UILabel>();
            input.m_setToDefaultButton = Child(page.transform, "SetToDefault").AddComponent<SBButton>();
            var scrollView = Child(page.transform, "Scroll View");
            // The panel is 400 high. ScrollBar is created as a sibling of Scroll View, not as its
            // child, and is linked through verticalScrollBar instead.
            scrollView.AddComponent<UIPanel>().height = 400;
            input.m_ScrollView = scrollView.AddComponent<UIScrollView>();
            input.m_ScrollView.verticalScrollBar = Child(page.transform, "ScrollBar").AddComponent<UIScrollBar>();
            // FlowLayout sits inside Scroll View, and m_flowlayoutTr keeps its transform.
            var flow = Child(scrollView.transform, "FlowLayout");
            flow.AddComponent<UIFlow>();
            input.m_flowlayoutTr = flow.transform;
            return page;
        }

        /// <summary>
        /// Passing false to SetParent keeps the new object's local position, rotation and scale, so
        /// every child starts at its parent's origin with identity rotation and unit scale.
        /// </summary>
        private static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Searches public and non-public instance fields of the runtime type. A private field
        /// declared on a base class is not found. When no field matches, GetField returns null and
        /// SetValue throws, so renaming a field in Preference_Appearance or Preferences_Input makes
        /// Register throw.
        /// </summary>
        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
