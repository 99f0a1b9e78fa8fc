/*
 * Undo step for removing images. Undo adds the stored images back one by one in list order, while
 * redo removes the whole list in one service call.
 */
using System.Collections.Generic;
using Script.Services;

namespace Script.UndoRedo.Selectables
{
    public class RemoveReferenceImageAction : ReferenceImageUndoAction
    {
        public RemoveReferenceImageAction(IEnumerable<ReferenceImage> referenceImages, IReferenceImageService referenceImageService) : base(referenceImages, referenceImageService)
        {
        }

        public override void undo()
        {
            foreach (var referenceImage in ReferenceImages)
            {
                ReferenceImageService.AddReferenceImage(referenceImage, UndoType.None);
            }
        }

        public override void redo()
        {
            ReferenceImageService.RemoveReferenceImages(ReferenceImages, UndoType.None);
        }
    }
}
