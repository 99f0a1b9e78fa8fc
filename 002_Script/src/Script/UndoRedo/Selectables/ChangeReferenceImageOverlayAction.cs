/*
 * Same pattern for the overlay flag: each image's IsOverlay is captured on creation, restored on
 * undo, and set to the single given value on redo.
 */
using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class ChangeReferenceImageOverlayAction : ChangeValueUndoAction<ReferenceImage, bool>
    {
        public ChangeReferenceImageOverlayAction(IEnumerable<ReferenceImage> referenceImages, bool valueSetTo) : base(
            referenceImages, valueSetTo)
        {
        }

        protected override bool GetValue(ReferenceImage item)
        {
            return item.IsOverlay;
        }

        protected override void SetValue(ReferenceImage item, bool value)
        {
            item.IsOverlay = value;
        }
    }
}
