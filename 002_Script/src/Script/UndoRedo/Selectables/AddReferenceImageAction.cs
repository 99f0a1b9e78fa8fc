/*
 * Undo step for adding one image. The image is wrapped in a one-element list; undo removes that
 * list through the service, and redo adds back its single entry.
 */
using System.Linq;
using Script.Services;

namespace Script.UndoRedo.Selectables
{
    public class AddReferenceImageAction : ReferenceImageUndoAction
    {
        public AddReferenceImageAction(ReferenceImage referenceImage, IReferenceImageService referenceImageService) : base(Enumerable.Repeat(referenceImage, 1), referenceImageService)
        {
        }

        public override void undo()
        {
            ReferenceImageService.RemoveReferenceImages(ReferenceImages, UndoType.None);
        }

        public override void redo()
        {
            ReferenceImageService.AddReferenceImage(ReferenceImages[0], UndoType.None);
        }
    }
}
