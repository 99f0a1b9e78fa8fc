/*
 * Tracks the distinct color codes used in the loaded file's main model and fires
 * LoadedModelColorsChangedSignal when that list changes. The part-added, part-removed, file-loaded
 * and primitive-color signals only mark the service dirty. The recount runs in LateTick, so a
 * burst of changes within one frame costs a single pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.StudioZenject.Signals.Model;
using Zenject;

namespace Script.Services
{
    public class LoadedModelColorService : ILoadedModelColorService, IInitializable, IDisposable, ILateTickable
    {
        public static readonly string MainModelIsNullExceptionMessage = "Main model could not be found.  Cannot get the model's current colors.";

        private readonly ILoadedFileService _loadedFileService;
        private readonly SignalBus _signalBus;
        public List<int> CurrentColors { get; private set; } = new List<int>();
        private bool _isDirty;

        public LoadedModelColorService(ILoadedFileService loadedFileService, SignalBus signalBus)
        {
            _loadedFileService = loadedFileService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            // Each handler only sets the flag, so the signal payloads are never read.
            _signalBus.Subscribe<PartAddedSignal>(OnModelChanged);
            _signalBus.Subscribe<PartRemovedSignal>(OnModelChanged);
            _signalBus.Subscribe<Studio.Application.Signals.FileState.FileFullyLoadedSignal>(OnModelChanged);
            _signalBus.Subscribe<PrimitivesColorChangedSignal>(OnModelChanged);
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<PartAddedSignal>(OnModelChanged);
            _signalBus.TryUnsubscribe<PartRemovedSignal>(OnModelChanged);
            _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(OnModelChanged);
            _signalBus.TryUnsubscribe<Studio.Application.Signals.FileState.FileFullyLoadedSignal>(OnModelChanged);
        }

        private void OnModelChanged()
        {
            _isDirty = true;
        }

        private void UpdateColors()
        {
            // SubModels[0] is treated as the main model. If no file is loaded the update throws,
            // once, as LateTick clears the flag before it.
            LDrawModel mainModel = _loadedFileService.LoadedFile?.SubModels[0];
            if (mainModel == null)
                throw new ApplicationException(MainModelIsNullExceptionMessage);

            List<int> newColors = new List<int>();
            // Parts are gathered recursively through user-level submodels, and each color is
            // counted once. Code 16 is left out, as are parts whose own model is a user-level
            // submodel, so a submodel reference adds no color of its own.
            foreach (LDrawPart subModelPart in mainModel.RecursiveSubLDrawPartsInUserLevelSubModelSet)
            {
                if (!newColors.Contains(subModelPart.ColorCode) && subModelPart.ColorCode != 16 && (subModelPart.Model == null || !subModelPart.Model.IsUserLevelSubModel))
                    newColors.Add(subModelPart.ColorCode);
            }

            //return early if the list didn't change
            if (newColors.SequenceEqual(CurrentColors)) return;

            CurrentColors = newColors;
            _signalBus.TryFire(new LoadedModelColorsChangedSignal(CurrentColors));
        }

        /// <summary>
        /// We use late tick to make sure all the model manipulation in other systems are completed
        /// </summary>
        public void LateTick()
        {
            if (!_isDirty) return;
            _isDirty = false;
            UpdateColors();
        }
    }
}
