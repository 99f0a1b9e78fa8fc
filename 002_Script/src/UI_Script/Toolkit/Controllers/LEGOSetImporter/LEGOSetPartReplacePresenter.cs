using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using NUnit.Framework;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.Common.Observables;
using Studio.DataModel.BackendData;
using Studio.Presentation.UI.Presenters;
using UnityEngine;
using Zenject;

namespace UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    /// <summary>
    /// Shows one replacement row per missing part, tracks the current choice for each, and on
    /// submit returns a map keyed by the missing part's BL item number; every change of choice is
    /// also written to preferences right away.
    /// </summary>
    public class LEGOSetPartReplacePresenter : ILEGOSetPartReplacePresenter
    {
        public List<IReplacementItemController> ReplacePartItemControllers { get; } = new();

        private const string k_DefaultNoDescription = "No description available.";
        private readonly CancellationTokenSource _cts;

        /// <summary>
        /// Holds exactly one entry per missing part once loading finishes; a part with no
        /// replacement maps to SkipReplacingPart rather than being left out.
        /// </summary>
        private readonly Dictionary<LEGOSetPartInfo, PartItemData> _selectedReplacements = new();

        private readonly IReadOnlyList<LEGOSetPartInfo> _missingParts;
        private readonly IPartReplacementService _partReplacementService;
        private readonly IReplacementItemController.Factory _replacementItemControllerFactory;
        private readonly ILEGOSetPartReplacementPreferences _replacementPreferences;
        private readonly IExternalLinksService _externalLinksService;
        private string cachedImageBaseUrl;
        private string cachedCatalogBaseUrl;

        private readonly IReadOnlyList<string> _stickerSheetsNotReplaceable;

        private readonly ILEGOSetPartReplaceView _viewComponent;

        public event Action<Dictionary<string, LEGOSetPartInfo>> Submitted;
        public event Action Cancelled;

        /// <param name="missingParts">The set of parts that were not found in the users Custom Parts Library</param>
        /// <param name="stickerSheetsNotReplaceable">Sticker sheet IDs that were not imported by LSI and could have had parts replaced</param>
        /// <param name="partReplacementService">The service that gets replacement options for parts</param>
        /// <param name="replacementPreferences">The ILEGOSetPartReplacementPreferences that holds users preferred replacement for subsequent imports</param>
        /// <param name="replacementItemControllerFactory">The factory to create the controller for the replacement items</param>
        /// <param name="viewComponentFactory">The view</param>
        /// <param name="externalLinksService">The service that gets URLS for different links like image base URls</param>
        public LEGOSetPartReplacePresenter(IReadOnlyList<LEGOSetPartInfo> missingParts, IReadOnlyList<string> stickerSheetsNotReplaceable, IPartReplacementService partReplacementService, ILEGOSetPartReplacementPreferences replacementPreferences, IReplacementItemController.Factory replacementItemControllerFactory, ILEGOSetPartReplaceView.Factory viewComponentFactory, IExternalLinksService externalLinksService)
        {
            // Null lists are treated as empty, so Initialize and FillListAsync can enumerate them
            // without checks.
            _missingParts = missingParts ?? new List<LEGOSetPartInfo>().AsReadOnly();
            _stickerSheetsNotReplaceable = stickerSheetsNotReplaceable ?? new List<string>().AsReadOnly();
            _partReplacementService = partReplacementService;
            _replacementPreferences = replacementPreferences;
            _externalLinksService = externalLinksService;
            _replacementItemControllerFactory = replacementItemControllerFactory;

            _viewComponent = viewComponentFactory.Create();
            _viewComponent.Cancelled += OnCancelled;
            _viewComponent.ReplacePartsButtonPressed += OnReplacePartsButtonPressed;

            _cts = new CancellationTokenSource();
            // If a link key is missing, the cached base URL stays null and is still passed on to
            // GetImageURL and GetCatalogURL.
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BL_ImageBase, out cachedImageBaseUrl);
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BL_CatalogBase, out cachedCatalogBaseUrl);
        }

        [Inject]
        public void Initialize()
        {
            // The note is shown once if any missing part has an undetermined type, not once per
            // part.
            if (_missingParts.Any(x => x.IsUndetermined))
            {
                _viewComponent.DisplayUndeterminedTypePartsNote();
            }

            HandleStickersSheetsNotImported(_stickerSheetsNotReplaceable);
            // Fire-and-forget; cancelling _cts from Cancel or Submit stops row creation partway
            // through the list.
            FillListAsync(_missingParts, _cts.Token).Forget();
        }

        private async UniTaskVoid FillListAsync(IReadOnlyList<LEGOSetPartInfo> missingParts, CancellationToken cancellationToken)
        {
            PartReplacementList[] partReplacementList = await _partReplacementService.GetPartReplacementOptionsAsync(missingParts, cancellationToken);
            
            // Results are matched to parts by index, so the service must return one list per
            // missing part, in the same order.
            Assert.IsTrue(missingParts.Count == partReplacementList.Length, "Mismatch between missing parts and replacement results");

            for (int i = 0; i < partReplacementList.Length; i++)
            {
                // Checked on each row so no rows are added to the view after the dialog has been
                // cancelled or submitted.
                cancellationToken.ThrowIfCancellationRequested();

                LEGOSetPartInfo missingPart = missingParts[i];

                ConvertToPartItemData(missingPart, partReplacementList[i], out IReplacementItemViewComponent.InitializationData replacementItemInitializationData);

                IReplacementItemController controller = CreateReplacementOptionViewAndController(missingPart, replacementItemInitializationData);
                ReplacePartItemControllers.Add(controller);

                // Set selected Replacement Part to be the prefered or first suggested
                if (replacementItemInitializationData.ReplacementPart.HasValue)
                {
                    // Add throws if the same missing part appears twice in the list.
                    _selectedReplacements.Add(missingPart, replacementItemInitializationData.ReplacementPart.Value);
                }
                else
                {
                    _selectedReplacements.Add(missingPart, PartItemData.SkipReplacingPart);
                }
            }

            // Loading is only cleared after every row exists; an exception or cancellation above
            // leaves the view in its loading state.
            _viewComponent.IsLoading.Value = false;
        }

        private void ConvertToPartItemData(LEGOSetPartInfo missingPart, PartReplacementList replacements, out IReplacementItemViewComponent.InitializationData initializationData)
        {
            var missingPartData = ConvertToPartItemData(missingPart);
            var suggestedReplacements = ConvertToPartItemData(replacements.SuggestedParts);
            var suggestedReplacement = GetSuggestedReplacement(missingPart.BLItemNumber, replacements, suggestedReplacements);
            var allCustomPartsWithEmpty = ConvertToPartItemData(replacements.AllCustomParts);

            initializationData = new IReplacementItemViewComponent.InitializationData()
            {
                MissingPart = missingPartData,
                ReplacementPart = suggestedReplacement,
                SuggestedReplacements = suggestedReplacements,
                AllCustomParts = allCustomPartsWithEmpty,
            };
        }

        private IReplacementItemController CreateReplacementOptionViewAndController(LEGOSetPartInfo missingPart, IReplacementItemViewComponent.InitializationData data)
        {
            IReplacementItemViewComponent view = _viewComponent.Replacements.CreateItem(
                data: data);

            IReplacementItemController controller = _replacementItemControllerFactory.Create(view);

            // The missing part is captured per row so that each row's change updates only its own
            // entry.
            controller.SelectedReplacement.ValueChanged += (_, newReplacement) =>
            {
                HandleReplacementUpdate(missingPart, newReplacement);
            };

            return controller;
        }

        /// <summary>
        /// Order of choice: the stored preference first, then the first suggestion, then null,
        /// which the caller records as skip.
        /// </summary>
        private PartItemData? GetSuggestedReplacement(string missingPartPriviNexItemNumber, PartReplacementList replacementList, IReadOnlyList<PartItemData> suggestedReplacements)
        {
            // Attempts to return preferred option 
            if (TryGetFromPreferences(missingPartPriviNexItemNumber, replacementList, out PartItemData preferredReplacement))
            {
                return preferredReplacement;
            }

            // Default to retuning the first suggested if no user prefered option
            if (suggestedReplacements.Count > 0)
            {
                return suggestedReplacements[0];
            }

            // Some parts have no suggested replacements e.g. minifigure accessories
            return null;
        }

        private bool TryGetFromPreferences(string priviNexItemNumber, PartReplacementList partReplacementList, out PartItemData preferredReplacement)
        {
            // Default to the first suggested by API, if no preference entry
            preferredReplacement = default(PartItemData);
            if (!_replacementPreferences.TryGetValue(priviNexItemNumber, out string replacementLDrawPartNumber))
            {
                return false;
            }

            // A stored skip is honored even if there are no suggestions at all.
            if (replacementLDrawPartNumber.Equals(PartItemData.SkipReplacingPart.LDrawFileName))
            {
                preferredReplacement = PartItemData.SkipReplacingPart;
                return true;
            }

            // Check if the preference exists as a suggested part
            var suggestedPart = partReplacementList.SuggestedParts.FirstOrDefault(x => x.LDrawFileName.Equals(replacementLDrawPartNumber));
            // PartReplacementOption is compared against its default because FirstOrDefault returns
            // the default when nothing matches.
            if (!suggestedPart.Equals(default(PartReplacementOption)))
            {
                preferredReplacement = ConvertToPartItemData(suggestedPart);
                return true;
            }

            // Not a suggested part so LDraw file must still exist, because if it has been removed we will set AllCustomParts to match the preference
            suggestedPart = partReplacementList.AllCustomParts.FirstOrDefault(x => x.LDrawFileName.Equals(replacementLDrawPartNumber));
            if (!suggestedPart.Equals(default(PartReplacementOption)))
            {
                preferredReplacement = ConvertToPartItemData(suggestedPart);
                return true;
            }

            // The clause below would ideally never run and so normally it would make more sense to use an unconditional Debug.Assert;
            // however, because it is independent of the runtime settings, and not influencable by the user,
            // we assert in a different way and explicitely not disappear when compiled in a release binary.
            Debug.LogWarning($"The preferred replacement LDraw Part Number: {replacementLDrawPartNumber} for missing PriviNex Item: {priviNexItemNumber}, could not be found."
                             + $"This could be caused by the LDraw file being removed from the users Custom Parts folder or the part not being recommended as a replacement from our API.");
            // Returning false falls back to the first suggestion; the stale preference is left as
            // it is until the user picks again.
            return false;
        }

        private void HandleStickersSheetsNotImported(IEnumerable<string> stickerSheetIDs)
        {
            var stickersSheetIDArray = stickerSheetIDs.ToArray();
            if (stickersSheetIDArray.Length > 0)
            {
                _viewComponent.HandleStickers(stickersSheetIDArray);
            }
        }

        private void OnCancelled()
        {
            _cts?.Cancel();
            Cancelled?.Invoke();
        }

        private void OnReplacePartsButtonPressed()
        {
            // Create custom part infos to send back to the controller
            Dictionary<string, LEGOSetPartInfo> modifiedPartsToReplace = new Dictionary<string, LEGOSetPartInfo>();
            // A missing part may end up with a replacement whose LDraw name is empty, which tells
            // the consumer that no temporary model should be created for it.
            foreach (var (missingPart, selectedReplacement) in _selectedReplacements)
            {
                // If both BL and LDraw fileName are empty e.i. the skip replacement option was selected, we need to stop the creation of a temporary model
                string ldrawFilename = !selectedReplacement.Equals(PartItemData.SkipReplacingPart) ? selectedReplacement.LDrawFileName : string.Empty;

                LEGOSetPartInfo customPartInfo = new LEGOSetPartInfo
                {
                    BLItemNumber = selectedReplacement.ID,
                    LDrawItemNumber = ldrawFilename,
                    PartDescription = selectedReplacement.Description,
                    ImageURL = selectedReplacement.ImageURL,
                    ItemType = ItemType.Part, // We only allow parts to be selected in this picker
                    IsSticker = false, // We know its a part because we only allow parts to be selected in this picker
                    Quantity = missingPart.Quantity,
                    ColorName = missingPart.ColorName,
                    BLColorID = missingPart.BLColorID,
                    LDrawColorID = missingPart.LDrawColorID
                };

                // Keyed by BL item number, so two missing parts with the same number but different
                // colors make Add throw.
                modifiedPartsToReplace.Add(missingPart.BLItemNumber, customPartInfo);
            }

            // The source is cancelled before the event fires so that FillListAsync stops; because
            // it is then disposed, a later Cancel would call Cancel on a disposed source.
            _cts?.Cancel();
            _cts?.Dispose();
            Submitted?.Invoke(modifiedPartsToReplace);
            _viewComponent.Close();
        }

        private void HandleReplacementUpdate(LEGOSetPartInfo missingPart, PartItemData? replacement)
        {
            // A null selection is stored as skip in both the preference and the current choice, so
            // the next import opens on skip too.
            if (replacement == null)
            {
                _replacementPreferences.SetValue(missingPart.BLItemNumber, PartItemData.SkipReplacingPart.LDrawFileName);
                _selectedReplacements[missingPart] = PartItemData.SkipReplacingPart;
            }
            else
            {
                _replacementPreferences.SetValue(missingPart.BLItemNumber, replacement.Value.LDrawFileName);
                _selectedReplacements[missingPart] = replacement.Value;
            }
        }

        private PartItemData ConvertToPartItemData(PartReplacementOption partInfo)
        {
            // If BL Item Number is not set, the part is a custom part and so we want to set the BLItemNumber equal to the ldraw file name to ensure any recommended parts duplicate parts are filtered out.
            // Warning this might break if BL filenames change formats, but this should never change unless they are changing the color to numerical format or changing something within the category.
            string blItemNumber = string.IsNullOrEmpty(partInfo.PriviNexItemNumber) ? partInfo.LDrawFileName[..^4] : partInfo.PriviNexItemNumber;

            return new PartItemData
            {
                ID = blItemNumber,
                Description = !string.IsNullOrEmpty(partInfo.Description) ? partInfo.Description : k_DefaultNoDescription,
                ImageURL = partInfo.GetImageURL(cachedImageBaseUrl),
                CatalogURL = partInfo.GetCatalogURL(cachedCatalogBaseUrl),
                LDrawFileName = partInfo.LDrawFileName,
                LDrawColorCodeForPreview = partInfo.LDrawColorCodeForPreview,
                BLColorCodeForPreview = partInfo.BLColorIDForPreview,
                IsCustomPart = partInfo.IsCustomPart,
            };
        }

        private PartItemData[] ConvertToPartItemData(IReadOnlyList<PartReplacementOption> partInformation)
        {
            PartItemData[] partsToReplace = new PartItemData[partInformation.Count];
            for (int i = 0; i < partInformation.Count; i++)
            {
                partsToReplace[i] = ConvertToPartItemData(partInformation[i]);
            }

            return partsToReplace;
        }

        private PartItemData ConvertToPartItemData(LEGOSetPartInfo partInfo)
        {
            return new PartItemData
            {
                ID = partInfo.BLItemNumber,
                Description = partInfo.PartDescription ?? k_DefaultNoDescription,
                ImageURL = partInfo.ImageURL,
                CatalogURL = partInfo.CatalogURL,
                LDrawFileName = partInfo.LDrawItemNumber,
                LDrawColorCodeForPreview = partInfo.LDrawColorID,
                BLColorCodeForPreview = partInfo.BLColorID
            };
        }
    }
}
