/*
 * Records each image's opacity at construction. Undo puts those values back, and redo sets every
 * image to the one opacity passed in.
 */
using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class ChangeReferenceImageOpacityAction : ChangeValueUndoAction<ReferenceImage, float>
    {
        public ChangeReferenceImageOpacityAction(IEnumerable<ReferenceImage> items, float valueToSet) : base(items, valueToSet)
        {
        }

        protected override float GetValue(ReferenceImage item)
        {
            return item.Opacity;
        }

        protected override void SetValue(ReferenceImage item, float value)
        {
            item.Opacity = value;
        }
    }
}
