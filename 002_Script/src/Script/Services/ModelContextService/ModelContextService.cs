/*
 * Summarises the loaded file's active model as counts of colliders, connectivities, bricks and
 * steps. ModelContextService reads the file from the loaded-file service on every call and returns
 * a ModelContext. The counts are -1 while the model is still loading or when counting throws. The
 * whole struct is default when no file is loaded.
 */
using System;
using Script.Architecture;
using UnityEngine;

namespace Script.Services.ModelContextService
{
    public struct ModelContext
    {
        public bool IsSubmodel { get; }
        public int Colliders { get; }
        public int Connectivities { get; }
        public int Bricks { get; }
        public int Steps { get; }

        public ModelContext(bool isSubModel, int colliders, int connectivities, int bricks, int steps)
        {
            IsSubmodel = isSubModel;
            Colliders = colliders;
            Connectivities = connectivities;
            Bricks = bricks;
            Steps = steps;
        }
    }

    public class ModelContextService : IModelContextService
    {
        private readonly ILoadedFileService _loadedFileService;

        public ModelContextService(ILoadedFileService loadedFileService)
        {
            _loadedFileService = loadedFileService;
        }

        public ModelContext GetLoadedModelContext()
        {
            var model = _loadedFileService.LoadedFile;
            if (model == null)
            {
                // default gives IsSubmodel false and every count zero, unlike the -1 counts of the
                // loading and failure cases.
                return default;
            }

            var loadedModel = model.ActiveModel;
            // The first submodel is taken as the main model, so any other active model is reported
            // as a submodel.
            var isSubModel = loadedModel != model.SubModels[0];

            if (!loadedModel.IsFullyLoaded)
            {
                Debug.LogWarning("Model is still loading");
                return new ModelContext(isSubModel, -1, -1, -1, -1);
            }

            try
            {
                var totalColliders = 0;
                var totalConnectivities = 0;

                for (var index = 0; index < loadedModel.RecursiveSubLDrawPartsList.Count; index++)
                {
                    var ldrawPart = loadedModel.RecursiveSubLDrawPartsList[index];
                    var subModel = ldrawPart.Model;

                    // Parts without a model and parts that are themselves submodels are skipped,
                    // so only leaf parts' lists are summed. A null collider or connectivity list
                    // adds zero.
                    if (subModel == null || subModel.isSubModel)
                    {
                        continue;
                    }

                    totalColliders += subModel.ColliderList?.Count ?? 0;
                    totalConnectivities += subModel.ConnectivityList?.Count ?? 0;
                }

                // Bricks and steps come straight from the active model, not from the loop above.
                return new ModelContext(isSubModel, totalColliders, totalConnectivities, loadedModel.TotalBricks, loadedModel.Steps.Count);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to get the context of the loaded model:\n " + e.Message);
                return new ModelContext(isSubModel, -1, -1, -1, -1);
            }
        }
    }
}
