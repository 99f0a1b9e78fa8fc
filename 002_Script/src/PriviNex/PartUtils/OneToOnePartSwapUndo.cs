/*
 * Undo record mapping each replaced part to its replacement; redo and undo each insert the absent
 * part at the present part's current position and then remove the present one.
 */
using System;
using System.Collections.Generic;

namespace PriviNex.PartUtils
{
    public class OneToOnePartSwapUndo : UndoAction
    {
        private readonly Dictionary<LDrawPart, LDrawPart> swapedPartMap;

        public OneToOnePartSwapUndo()
        {
            swapedPartMap = new Dictionary<LDrawPart, LDrawPart>();
        }

        public void AddSwapedPart(LDrawPart fromPart, LDrawPart toPart)
        {
            // Recording a part that is already in the map throws from Dictionary.Add.
            swapedPartMap.Add(fromPart, toPart);
        }

        public override void redo()
        {
            setEditingPart();
            foreach (var pair in swapedPartMap)
            {
                LDrawPart fromPart = pair.Key;
                LDrawPart toPart = pair.Value;
                // Inserting before removing reads fromPart's step and index while it is still in
                // the model.
                BLStudioWrapper.Instance.insertBrick(fromPart.ParentStep, toPart, fromPart.Index, false, true);
                BLStudioWrapper.Instance.removeBrick(fromPart, false);
            }
        }

        public override void undo()
        {
            setEditingPart();
            foreach (var pair in swapedPartMap)
            {
                LDrawPart fromPart = pair.Key;
                LDrawPart toPart = pair.Value;
                
                BLStudioWrapper.Instance.insertBrick(toPart.ParentStep, fromPart, toPart.Index, false, true);
                BLStudioWrapper.Instance.removeBrick(toPart, false);
            }
        }
    }
}
