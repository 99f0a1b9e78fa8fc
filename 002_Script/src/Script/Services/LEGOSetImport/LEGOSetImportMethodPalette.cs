/*
 * Imports a LEGO set as a new custom brick palette instead of placing bricks in the scene.
 * ImportSetAsync fills a fresh bucket with one counted item per part, using the replacement part
 * where one exists. It wraps the bucket in a palette under a name no existing palette uses,
 * registers that palette in the database and makes it the default palette. Parts still lacking an
 * LDraw number are returned instead of being added.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Bucket;
using Script.Services.LEGOSetImport.Categories;
using UnityEngine;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetImportMethodPalette : ILEGOSetImportMethod
    {
        private readonly Bucket_Factory     _bucketFactory;
        private readonly PaletteDataBase    _paletteDatabase;
        private readonly BrickPalette_Factory    _brickPaletteFactory;
        private readonly BLStudioConfig     _blStudioConfig;
        public string DisplayName => "As palette";

        /// <summary>
        /// Injected constructor that pulls the config out of Preferences; the public overload takes
        /// the config directly.
        /// </summary>
        [Inject]
        LEGOSetImportMethodPalette(Bucket_Factory bucketFactory, PaletteDataBase paletteDatabase, BrickPalette_Factory brickPaletteFactory, Preferences preferences)
        {
            _bucketFactory    = bucketFactory;
            _paletteDatabase  = paletteDatabase;
            _brickPaletteFactory   = brickPaletteFactory;
            _blStudioConfig   = preferences.BLStudioConfig;
        }

        public LEGOSetImportMethodPalette(Bucket_Factory bucketFactory, PaletteDataBase paletteDatabase, BrickPalette_Factory brickPaletteFactory, BLStudioConfig blStudioConfig)
        {
            _bucketFactory    = bucketFactory;
            _paletteDatabase  = paletteDatabase;
            _brickPaletteFactory   = brickPaletteFactory;
            _blStudioConfig   = blStudioConfig;
        }

        /// <summary>
        /// Palette import is offered for every set.
        /// </summary>
        public UniTask<bool> CanImportSetAsync(LEGOSetQueryResultItem setNumber)
        {
            return UniTask.FromResult(true);
        }

        public UniTask<List<LEGOSetPartInfo>> ImportSetAsync(LEGOSetQueryResultItem info, IReadOnlyList<LEGOSetPartInfo> parts, Dictionary<string, LEGOSetPartInfo> replacementDict, CancellationToken cancellationToken, IProgress<Studio.DataModel.Info.BasicProgressData> progressUpdate)
        {
            var newBucket = _bucketFactory.Create();
            newBucket.IsLoaded            = true;
            newBucket.IsUsingBrickCounting = true;
            // If the name is taken, underscores are appended one at a time until the database
            // accepts it, e.g. "N" becomes "N_" and then "N__".
            var newPaletteName = info.SetNumber + " " + info.SetName;
            while(!_paletteDatabase.IsNewPaletteName(newPaletteName))
            {
                newPaletteName += '_';
            }

            var notImportedParts = new List<LEGOSetPartInfo>();
            foreach (var part in parts)
            {
                var partToImport = part;
                LEGOSetPartInfo replacementPart;
                // Replacements are looked up by BrickLink item number; a null dictionary leaves
                // every part as it is.
                if (replacementDict?.TryGetValue(part.BLItemNumber, out replacementPart) is true)
                {
                    partToImport = replacementPart;
                }

                if (string.IsNullOrEmpty(partToImport.LDrawItemNumber))
                {
                    // Unlike the loose-part method, the original part is reported here rather than
                    // its replacement.
                    notImportedParts.Add(part);
                    continue;
                }

                var bucketItem = new BucketItem
                {
                    ColorCode = partToImport.LDrawColorID,
                    Description = partToImport.PartDescription,
                    ModelFileName = partToImport.LDrawItemNumber,
                    ModelName = partToImport.BLItemNumber,
                    qty = partToImport.Quantity
                };

                // Items are added with doNotify false and createNew true.
                newBucket.AddItem(bucketItem, doNotify: false, createNew: true);
            }

            var newBrickPalette = _brickPaletteFactory.Create(newBucket, new BrickPaletteInitializationData
            {
                PaletteName       = newPaletteName,
                IsCategory        = false,
                EnableBrickColors = true,
                EnableBrickCounting = true,
                ForceToSetModified = true,
                IsCustomPalette = true,
                BrickSortingType = BrickPaletteInitializationData.BrickSortingT.Default,
            });

            // Adds the palette with setIndex enabled, then stores its name as the default palette
            // in the config.
            _paletteDatabase.addPalette(newBrickPalette, setIndex: true);

            _blStudioConfig.DefaultPalette = newBrickPalette.Name;


            // All work is synchronous, so the returned task is already complete.
            return UniTask.FromResult(notImportedParts);
        }
    }
}
