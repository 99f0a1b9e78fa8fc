// The start: does the engine's part and no more. It sets the application's folders, composes each
// scene the code loads (objects, serialized fields as the editor sets them, the Zenject context and
// its installers) and runs the player loop. All logic it starts is the program's own.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Studio.Common.Path;
using Studio.Startup.MonoInstallers;
using Studio.Startup.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Item = Studio.DataModel.Preferences.DataTypes.KeyboardShortcutItemT;

namespace Studio.Host
{
    public static class StudioHost
    {
        public const string FirstSceneName = "Startup";

        public const string BuildModeSceneName = "BuildMode";

        private static bool s_projectContextComposed;

        /// <summary>
        /// The build-mode scene's AutomatedTest runs the program's own tests (its IsOnTesting ticked, as in the
        /// editor); the files they read are then copied from apptest/ into the root folder.
        /// </summary>
        public static bool AutomatedTestOn;

        public const string ProductVersion = "2.1.0";

        /// <summary>
        /// Points the engine's folders at root and registers the scenes.
        /// </summary>
        public static void Prepare(string root)
        {
            root = Path.GetFullPath(root);
            HostFolderPath.Root = root;
            UnityEngine.Application.SetFolders(Path.Combine(root, "app", "Studio_Data"), Path.Combine(root, "persistent"),
                Path.Combine(root, "temp"), Path.Combine(root, "app", "Studio_Data", "StreamingAssets"));
            // The player's version, as the player settings give it: the newest that the stand-in update server lists.
            UnityEngine.Application.SetProductInfo(null, null, ProductVersion);
            SceneManager.RegisterScene(0, FirstSceneName, () => ComposeFirstScene());
            SceneManager.RegisterScene(1, BuildModeSceneName, () => ComposeBuildModeScene());
            ComposeProjectContext();
            // The build-mode scene's part prefab: one drawable element.
            Resources.RegisterPrefab("Part", go => go.AddComponent<DrawableElement>());
            // A file tab: its label, collaboration icon and close button.
            Resources.RegisterPrefab("Tabbar_TabItem", go =>
            {
                go.AddComponent<UIWidget>();
                go.AddComponent<UIToggle>();
                var label = new GameObject("Label").AddComponent<UILabel>();
                label.transform.SetParent(go.transform, false);
                var icon = new GameObject("Icon").AddComponent<UISprite>();
                icon.transform.SetParent(go.transform, false);
                var close = new GameObject("Close").AddComponent<UIEventListener>();
                close.transform.SetParent(go.transform, false);
                if (typeof(BLStudio).Assembly.GetType("Tabbar_TabItem") is { } tabItem)
                {
                    go.AddComponent(tabItem);
                }
            });
            // The instruction maker, which the build mode's InstMaker command opens over the open model.
            Resources.RegisterPrefab("InstructionMaker", ComposeInstructionMaker);
            // The install folder's TestServer2.txt points the update services at the stand-in update server.
            Directory.CreateDirectory(Path.Combine(root, "app"));
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "TestServer2.txt"), Path.Combine(root, "app", "TestServer2.txt"), true);
            // The partner tool's settings point the official-bricks update at the stand-in backend.
            var partnerToolConfig = Path.Combine(root, "cache", "AppData", "partner-tool-config.json");
            if (!File.Exists(partnerToolConfig))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(partnerToolConfig));
                File.Copy(Path.Combine(System.AppContext.BaseDirectory, "partner-tool-config.json"), partnerToolConfig);
            }
            // A fresh install folder gets the host's small LDraw library (parts, primitives, index files).
            var ldraw = Path.Combine(root, "app", "ldraw");
            if (!Directory.Exists(ldraw))
            {
                var source = Path.Combine(System.AppContext.BaseDirectory, "ldraw");
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(ldraw, Path.GetRelativePath(source, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            // The install folder's data gets the host's LDD and LXFML part mapping files.
            foreach (var file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "appdata")))
            {
                var target = Path.Combine(root, "app", "data", Path.GetFileName(file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target))
                    File.Copy(file, target);
            }
            if (AutomatedTestOn)
            {
                var source = Path.Combine(System.AppContext.BaseDirectory, "apptest");
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(root, Path.GetRelativePath(source, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
            // The machine around the engine: the user's browser, and trust in the stand-in servers on 127.0.0.1.
            UnityEngine.Application.OpenURLHandler = global::Stubs.Browser.SystemBrowser.Open;
            global::Stubs.Browser.SystemBrowser.TrustLoopbackCertificates();
            // Asset types the code loads through Resources.
            ScriptableObjectAssets.Register(typeof(LanguageItem));
            // The widget-kit prefabs the screens load.
            NguiPrefabs.Register();
            PreferencesPrefabs.Register();
        }

        /// <summary>
        /// The first scene: a SceneContext with the path installer and the program's installer.
        /// </summary>
        public static SceneContext ComposeFirstScene()
        {
            var context = ComposeStudioContext();
            // The start-up sequence: consent, notifications, updates, then the build-mode scene.
            new GameObject("UnityConfiguration").AddComponent<UnityConfiguration>();
            return context;
        }

        /// <summary>
        /// The SceneContext of the program's scenes, with the path installer and the program's installer
        /// and their fields as the editor sets them, and the widget kit's root.
        /// </summary>
        private static SceneContext ComposeStudioContext()
        {
            var contextObject = new GameObject("SceneContext");
            var pathInstaller = contextObject.AddComponent<StudioPathMonoInstaller>();
            SetPathFields(pathInstaller);
            var studioInstaller = contextObject.AddComponent<StudioMonoInstaller>();
            SetField(studioInstaller, "_externalEndPointsMapFilePath",
                HostFolderPath.Create(Path.Combine(System.AppContext.BaseDirectory, "ExternalEndPointsMap.json")));
            SetField(studioInstaller, "_unityAnalyticsPreferences", PreferencesAsset<Script.Preference.UnityAnalyticsPreferences>(
                "_isOptedIn", "_hasDisplayedOptInDialog", "_hasPreviouslyTrackedData"));
            SetField(studioInstaller, "_yesNoDialogDontShowAgainPreferences", PreferencesAsset<Script.Preference.YesNoDialogDontShowAgainPreferences>(
                "_dontShowInstGeneratingSteps", "_dontShowInstReorderSortByOption", "_dontShowLEGOSetPaletteMessage", "_dontShowFirstTimeSignInMessage"));
            SetField(studioInstaller, "_legoSetSearchPreferences", LEGOSetSearchPreferencesAsset());
            SetField(studioInstaller, "_staticKeyboardShortcuts", StaticKeyboardShortcutsAsset());
            var storedUserInfo = ScriptableObject.CreateInstance<Script.Preference.StoredUserInfoPreference>();
            var storedUserId = ScriptableObject.CreateInstance<Studio.PreferencesFramework.PreferenceTypes.StringPreference>();
            storedUserId.name = nameof(Script.Preference.StoredUserInfoPreference) + "_id";
            SetField(storedUserInfo, "_id", storedUserId);
            SetField(studioInstaller, "_storedUserInfoPreference", storedUserInfo);
            SetField(studioInstaller, "_modelExportPreferences", ModelExportPreferencesAsset());
            var context = contextObject.AddComponent<SceneContext>();
            context.Installers = new List<MonoInstaller> { pathInstaller, studioInstaller };
            NguiPrefabs.ComposeUIRoot();
            return context;
        }

        /// <summary>
        /// The set search's preferences asset with its five preference assets, each kept under the asset's and the field's name.
        /// </summary>
        private static Script.Preference.LEGOSetSearchPreferences LEGOSetSearchPreferencesAsset()
        {
            var preferences = ScriptableObject.CreateInstance<Script.Preference.LEGOSetSearchPreferences>();
            void Set<TPreference>(string field, object defaultValue = null) where TPreference : ScriptableObject
            {
                var preference = ScriptableObject.CreateInstance<TPreference>();
                preference.name = nameof(Script.Preference.LEGOSetSearchPreferences) + field;
                if (defaultValue != null)
                {
                    var defaultField = typeof(TPreference).BaseType.GetField("_defaultValue", BindingFlags.Instance | BindingFlags.NonPublic);
                    defaultField.SetValue(preference, defaultValue);
                }
                SetField(preferences, field, preference);
            }

            Set<Studio.PreferencesFramework.PreferenceTypes.StringPreference>("_categoryFilter", "All sets");
            Set<Script.Preference.PreferenceTypes.LEGOSetSortTypePreference>("_sortType");
            Set<Script.Preference.PreferenceTypes.BLSortOrderPreference>("_sortOrder");
            Set<Studio.PreferencesFramework.PreferenceTypes.BoolPreference>("_completeSetFilter");
            Set<Studio.PreferencesFramework.PreferenceTypes.StringPreference>("_searchText", "");
            return preferences;
        }

        /// <summary>
        /// The model export preferences asset with its LXFML version preference, kept under the asset's and the
        /// field's name.
        /// </summary>
        private static Script.Preference.ModelExportPreferences ModelExportPreferencesAsset()
        {
            var preferences = ScriptableObject.CreateInstance<Script.Preference.ModelExportPreferences>();
            var version = ScriptableObject.CreateInstance<Script.Preference.PreferenceTypes.LXFMLVersionPreference>();
            version.name = nameof(Script.Preference.ModelExportPreferences) + "_lxfmlExportVersion";
            SetField(preferences, "_lxfmlExportVersion", version);
            return preferences;
        }

        /// <summary>
        /// The shipped keyboard shortcuts as the asset lists them: Escape, delete, the edit commands on both
        /// platforms' keys, and the file commands' Windows keys.
        /// </summary>
        private static Script.Services.StaticKeyboardShortcutsScriptableObject StaticKeyboardShortcutsAsset() =>
            ShortcutsAsset(Item.Escape, Item.Delete, Item.Delete_Alternative, Item.Undo, Item.Redo, Item.Cut, Item.Copy, Item.Paste,
                Item.New, Item.Open, Item.Save, Item.SaveAs);

        /// <summary>
        /// The instruction maker's shipped keyboard shortcuts as its asset lists them: the same keys for its own
        /// commands (no New).
        /// </summary>
        private static Script.Services.StaticKeyboardShortcutsScriptableObject InsStaticKeyboardShortcutsAsset() =>
            ShortcutsAsset(Item.etc_Esc, Item.object_Delete, Item.object_Delete, Item.edit_Undo, Item.edit_Redo, Item.edit_Cut,
                Item.edit_Copy, Item.file_Paste, Item.None, Item.file_Open, Item.file_Save, Item.file_SaveAs);

        private static Script.Services.StaticKeyboardShortcutsScriptableObject ShortcutsAsset(Item escape, Item delete, Item backspace,
            Item undo, Item redo, Item cut, Item copy, Item paste, Item newFile, Item open, Item save, Item saveAs)
        {
            var asset = ScriptableObject.CreateInstance<Script.Services.StaticKeyboardShortcutsScriptableObject>();
            void Add(string keyString, Item item) =>
                asset.KeyboardShortcutsList.Add(new Script.Services.StaticKeyboardShortcutsScriptableObject.KeyboardShortcutPair { KeyString = keyString, KeyboardShortcutItem = item });

            Add("Escape", escape);
            Add("Delete", delete);
            Add("Backspace", backspace);
            foreach (var modifier in new[] { "Ctrl+", "Cmd+" })
            {
                Add(modifier + "Z", undo);
                Add("Shift+" + modifier + "Z", redo);
                Add(modifier + "X", cut);
                Add(modifier + "C", copy);
                Add(modifier + "V", paste);
            }
            Add("Ctrl+Y", redo);
            if (newFile != Item.None)
                Add("Ctrl+N", newFile);
            Add("Ctrl+O", open);
            Add("Ctrl+S", save);
            Add("Shift+Ctrl+S", saveAs);
            return asset;
        }

        /// <summary>
        /// A preferences asset with its flag assets, each kept under the asset's and the field's name.
        /// </summary>
        private static T PreferencesAsset<T>(params string[] fields) where T : ScriptableObject
        {
            var preferences = ScriptableObject.CreateInstance<T>();
            foreach (var field in fields)
            {
                var preference = ScriptableObject.CreateInstance<Studio.PreferencesFramework.PreferenceTypes.BoolPreference>();
                preference.name = typeof(T).Name + field;
                SetField(preferences, field, preference);
            }

            return preferences;
        }

        /// <summary>
        /// The project context's own declarations, as its prefab holds them: the file-state signals that
        /// objects outside the scenes (ColliderCountManager) hear through the project's SignalBus.
        /// </summary>
        private static void ComposeProjectContext()
        {
            if (s_projectContextComposed)
                return;
            s_projectContextComposed = true;
            var container = ProjectContext.Instance.Container;
            container.DeclareSignal<Studio.Application.Signals.FileState.FileLoadingSignal>().OptionalSubscriber();
            container.DeclareSignal<Studio.Application.Signals.FileState.AllFilesClosedSignal>().OptionalSubscriber();
        }

        /// <summary>
        /// The build-mode scene: a SceneContext with the first scene's installers and the build-mode
        /// installer, the 3D view, and the editor's scene objects.
        /// </summary>
        public static SceneContext ComposeBuildModeScene()
        {
            var context = ComposeStudioContext();
            context.Installers.Add(context.gameObject.AddComponent<BuildModeMonoInstaller>());

            var viewport = new GameObject("Viewport").AddComponent<Script.UI_Script.Viewport.StudioViewport>();
            viewport.ViewportCamera_go = new GameObject("ViewportCamera");
            viewport.ViewportCamera_go.AddComponent<Camera>();
            viewport.ViewportCamera_go.transform.SetParent(viewport.transform, false);
            // Its camera rig: the orbit control moves the view's camera, from which rays are cast.
            viewport.ViewportCameraRig = viewport.gameObject.AddComponent<ViewportCameraRig>();
            viewport.ViewportCameraRig.OrbitControl = viewport.ViewportCamera_go.AddComponent<OrbitControl>();
            viewport.ViewportCameraRig.RaycastCamera = viewport.ViewportCamera_go.GetComponent<Camera>();
            viewport.ViewportBrickControl = viewport.gameObject.AddComponent<ViewportBrickControl>();
            // The user's pointer rests on the 3D view.
            ViewportsManager.Instance.HoverViewport = viewport;
            // The building palette with its search box, its colour tile and its parts gallery.
            var palette = new GameObject("BuildingPalettePanel").AddComponent<BuildingPalettePanel>();
            var searchBox = new GameObject("SearchBox");
            searchBox.transform.SetParent(palette.transform, false);
            searchBox.AddComponent<UIInput>();
            searchBox.AddComponent<SearchBox>();
            new GameObject("ColorTile").AddComponent<ColorTileForBuildingPalette>().transform.SetParent(palette.transform, false);
            new GameObject("GalleryPanel").AddComponent<GalleryPanel>().transform.SetParent(palette.transform, false);
            // The widget kit's UI root with the overlay panels the dialogs open on.
            NguiPrefabs.ComposeUIRoot();

            // The scene's scripts are found by name, as the scene file names them: one whose file is not
            // built yet is left out of the scene.
            var scripts = typeof(BLStudio).Assembly;
            if (scripts.GetType("Studio.Startup.MonoInstallers.GameWorldMonoInstaller") is { } gameWorldInstallerType)
            {
                var gameWorldInstaller = (MonoInstaller)context.gameObject.AddComponent(gameWorldInstallerType);
                // The recent-parts window starts hidden.
                var recentWidgetPreferences = ScriptableObject.CreateInstance<Script.Preference.RecentWidgetPreferences>();
                foreach (var field in new[] { "_width", "_height", "_posX", "_posY" })
                {
                    var preference = ScriptableObject.CreateInstance<Studio.PreferencesFramework.PreferenceTypes.IntPreference>();
                    preference.name = "RecentWidgetPreferences" + field;
                    SetField(recentWidgetPreferences, field, preference);
                }

                var isHidden = ScriptableObject.CreateInstance<Studio.PreferencesFramework.PreferenceTypes.BoolPreference>();
                isHidden.name = "RecentWidgetPreferences_isHidden";
                typeof(Studio.PreferencesFramework.PreferenceBase<bool>).GetField("_defaultValue", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(isHidden, true);
                SetField(recentWidgetPreferences, "_isHidden", isHidden);
                SetField(gameWorldInstaller, "_recentWidgetPreferences", recentWidgetPreferences);
                context.Installers.Add(gameWorldInstaller);
            }

            if (scripts.GetType("Tabbar") is { } tabbar)
            {
                new GameObject("Tabbar").AddComponent(tabbar);
            }

            // The step list.
            new GameObject("StepList").AddComponent<StepList>();

            // The off-screen world that draws the recent-parts window's thumbnails.
            new GameObject("RenderTextureWorld").AddComponent<RenderTextureWorld>();

            // The keyboard shortcuts and the menu commands they run.
            var shortcuts = new GameObject("KeyboardShortCutManager");
            shortcuts.AddComponent<MenuHandler>();
            shortcuts.AddComponent<KeyboardShortCutManager>();

            if (scripts.GetType("AutomatedTest") is { } automatedTestType)
            {
                var automatedTest = new GameObject("AutomatedTest").AddComponent(automatedTestType);
                automatedTestType.GetField("IsOnTesting").SetValue(automatedTest, AutomatedTestOn);
            }

            if (scripts.GetType("GameWorld") is { } gameWorldType)
            {
                var gameWorld = new GameObject("GameWorld").AddComponent(gameWorldType);
                SetField(gameWorld, "_referenceImageRoot", new GameObject("ReferenceImageRoot").AddComponent<ReferenceImageRoot>());
                gameWorldType.GetField("BuildingPalette_h").SetValue(gameWorld, new GameObject("BuildingPalette_h"));
                gameWorldType.GetField("BuildingPalette_v").SetValue(gameWorld, new GameObject("BuildingPalette_v"));
            }

            return context;
        }

        /// <summary>
        /// The instruction maker's screen, as its scene holds it: its own context (the instruction maker's mode and
        /// fixed keys), the step editor and the page design, the main menu, the menu handler and the keyboard
        /// shortcuts. It works on the file the build mode has open.
        /// </summary>
        public static void ComposeInstructionMaker(GameObject maker)
        {
            var installer = maker.AddComponent<InstructionMakerMonoInstaller>();
            SetField(installer, "_staticKeyboardShortcuts", InsStaticKeyboardShortcutsAsset());
            maker.AddComponent<GameObjectContext>().Installers.Add(installer);
            maker.AddComponent<InstructionModeUIManager>();
            maker.AddComponent<Ins_StepEditor>();
            var stepView = maker.AddComponent<Ins_StepEditor_Viewport>();
            // Its 3D view's camera rig, as the build mode's: the orbit control on the view's camera.
            var stepCamera = new GameObject("StepEditorCamera");
            stepCamera.transform.SetParent(maker.transform, false);
            stepView.ViewportCameraRig = stepCamera.AddComponent<ViewportCameraRig>();
            stepView.ViewportCameraRig.OrbitControl = stepCamera.AddComponent<OrbitControl>();
            stepView.ViewportCameraRig.RaycastCamera = stepCamera.AddComponent<Camera>();
            stepView.ViewportBrickControl = stepCamera.AddComponent<ViewportBrickControl>();
            maker.AddComponent<Ins_PageDesign_PageCardList>();
            maker.AddComponent<Ins_PageDesign_PageView>();
            maker.AddComponent<Ins_PageDesign_Navigator>();
            maker.AddComponent<Ins_PageDesign_Properties>();
            maker.AddComponent<Ins_RenderTextureWorldExtension>();
            maker.AddComponent<Ins_MainMenu>();
            maker.AddComponent<Ins_MenubarForMac>();
            maker.AddComponent<Ins_MenuHandler>();
            maker.AddComponent<Ins_KeyboardShortCutManager>();
        }

        private static void SetPathFields(StudioPathMonoInstaller installer)
        {
            var paths = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "StudioPaths.json")));
            foreach (var pair in paths)
            {
                DynamicPathBase asset = HostFolderPath.Create(pair.Value);
                var field = typeof(StudioPathMonoInstaller).GetField(pair.Key, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field.FieldType == typeof(PartnerToolCompilerFlagPathSelector))
                {
                    var selector = ScriptableObject.CreateInstance<PartnerToolCompilerFlagPathSelector>();
                    SetField(selector, "_defaultPath", asset);
                    asset = selector;
                }

                field.SetValue(installer, asset);
            }

            SetField(installer, "_temporaryCachePath", ScriptableObject.CreateInstance<UnityTemporaryCachePath>());
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
