using Script.StudioZenject.Signals.Model;
using Studio.Application.Signals;
using Studio.Application.Signals.FileState;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Binds the editor of the build-mode scene: the model operations, the open files, the
    /// selection and editing state, the services that follow the loaded model, and their signals.
    /// </summary>
    public class BuildModeMonoInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<BLStudio>().AsSingle().NonLazy();
            Container.Bind<BLStudioWrapper>().AsSingle().NonLazy();
            Container.Bind<TabbarManager>().AsSingle();
            Container.Bind<SelectionManager>().FromInstance(SelectionManager.Instance).AsSingle();
            Container.Bind<SubModelEditingManager>().FromInstance(SubModelEditingManager.Instance).AsSingle();
            Container.Bind<AssemblyManager>().FromInstance(AssemblyManager.Instance).AsSingle();
            Container.Bind<ViewportsManager>().FromInstance(ViewportsManager.Instance).AsSingle();
            Container.Bind<LocalRepository>().FromInstance(LocalRepository.Instance).AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.LoadedModelColorService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.CheapestColorBrickService>().AsSingle();
            Container.Bind<Script.Services.LEGOSetImport.ILEGOSetImportMethod>().To<Script.Services.LEGOSetImport.LEGOSetImportMethodLooseParts>().AsSingle();
            Container.Bind<Script.Services.LEGOSetImport.ILEGOSetImportMethod>().To<Script.Services.LEGOSetImport.LEGOSetImportMethodPalette>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.ModelContextService.ModelContextService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Services.QueuedFileOpenService>().AsSingle();
            Container.Bind<Script.Services.INPSService>().To<Script.Services.NPSService>().AsSingle();
            // Feedback prompts: counted on the features' signals, shown over the open views.
            Container.BindInterfacesAndSelfTo<Script.Services.FeedbackNotificationService>().AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.FeedbackNotificationViewService>().AsSingle().NonLazy();
            // What the keyboard shortcuts act on: the open views, the palette colour, the base plate, the action palettes.
            Container.BindInterfacesAndSelfTo<Studio.UI.ViewStack>().AsSingle();
            Container.Bind<Script.Services.ISelectedColorService>().To<Script.Services.SelectedColorService>().AsSingle();
            Container.Bind<Script.Preference.IBasePlatePreferences>().To<Script.Preference.BasePlatePreferences>().AsSingle();
            Container.Bind<Script.UI_Script.ActionPalette.IActionPaletteService>().To<Script.UI_Script.ActionPalette.ActionPaletteService>().AsSingle();
            Container.Bind<FlexibleBrickManager>().FromInstance(FlexibleBrickManager.Instance).AsSingle();
            // Selection sets of the open files, and the dialog that uploads the loaded model to My Models.
            Container.BindInterfacesTo<PartnerTool.LxfmlSupport.SelectionSetsManager>().AsSingle();
            Container.BindFactory<UploadToMyModelsDialog, UploadToMyModelsDialog_Factory>().FromMethod(c =>
            {
                // Injected while inactive, so Awake finds its services, as a prefab made by the container is.
                var prefab = (UnityEngine.GameObject)UnityEngine.Resources.Load("UI Elements/UploadToMyModelsDialog");
                prefab.SetActive(false);
                var dialog = UnityEngine.Object.Instantiate(prefab).GetComponent<UploadToMyModelsDialog>();
                prefab.SetActive(true);
                c.Inject(dialog);
                dialog.gameObject.SetActive(true);
                return dialog;
            });
            Container.DeclareSignal<UploadToMyModelsSucceededSignal>().OptionalSubscriber();
            Container.DeclareSignal<UploadToMyModelsFailedSignal>().OptionalSubscriber();
            Container.BindInterfacesTo<Script.ActivityTracking.Services.UploadToMyModelsTrackingService>().AsSingle();

            // The instruction maker's data of the loaded model: its documents, pages and the step table.
            Container.BindFactory<Ins_InsData, Ins_InsData.Factory>();
            // The model file reader behind openModelByPath (.ldr, .mpd, .io, .lxf, .lxfml).
            Container.BindFactory<Script.Supports.ILDrawFileLoader.InitializationData, Script.Supports.ILDrawFileLoader, Script.Supports.ILDrawFileLoader.Factory>().To<Script.Supports.LDrawFileLoader>();
            Container.BindFactory<Ins_InsData, Script.InstructionMaker.DataV2.ContentItemCollectionData, Script.InstructionMaker.DataV2.ContentItemCollectionData.Factory>();
            Container.BindFactory<Ins_InsData, Ins_PageItemData, Ins_PageItemData.Factory>();
            Container.BindInterfacesAndSelfTo<InstructionMaker.StepItemDataService>().AsSingle().NonLazy();

            // The exit routine's signal: the home screen, when open, hears it.
            Container.DeclareSignal<TryingToQuitSignal>().OptionalSubscriber();
            Container.DeclareSignal<FileFullyLoadedSignal>();
            Container.DeclareSignal<FileLoadingProgressChangedSignal>();
            Container.DeclareSignal<FileClosedSignal>();
            Container.DeclareSignal<PrimitivesAddedSignal>();
            Container.DeclareSignal<PrimitivesRemovedSignal>();
            Container.DeclareSignal<PrimitivesColorChangedSignal>();
            Container.DeclareSignal<PartsModelChangedSignal>();
            Container.DeclareSignal<PartAddedSignal>();
            Container.DeclareSignal<PartRemovedSignal>();
            Container.DeclareSignal<ModelBoundsUpdatedSignal>();
            Container.DeclareSignal<LoadedModelColorsChangedSignal>();
        }
    }
}
