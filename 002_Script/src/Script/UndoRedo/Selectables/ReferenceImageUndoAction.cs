using System.Collections.Generic;
using System.Linq;
using Script.Services;

namespace Script.UndoRedo.Selectables
{
    /// <summary>
    /// Undo action with list of images and manager for those images.
    /// </summary>
    public abstract class ReferenceImageUndoAction : UndoAction
    {
        protected readonly List<ReferenceImage> ReferenceImages;
        protected readonly IReferenceImageService ReferenceImageService;

        protected ReferenceImageUndoAction(IEnumerable<ReferenceImage> referenceImages, IReferenceImageService referenceImageService)
        {
            // Copies the sequence into a list so a lazy enumerable is evaluated only once.
            ReferenceImages = referenceImages.ToList();
            ReferenceImageService = referenceImageService;
        }
    }
}
