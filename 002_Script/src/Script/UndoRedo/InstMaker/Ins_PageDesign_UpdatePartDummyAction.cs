/*
 * Undo step whose undo and redo do the same thing: clear the part's cached render texture and
 * report the current step as modified. It stores only the target part and restores no values of
 * its own.
 */
using UnityEngine;

namespace Script.UndoRedo.InstMaker
{
    /// <summary>
    /// Ins_PartDummyAction
    /// </summary>
    public class Ins_PageDesign_UpdatePartDummyAction : UndoAction
    {
        private readonly LDrawPart _targetPart;

        public Ins_PageDesign_UpdatePartDummyAction(LDrawPart targetPart)
        {
            this._targetPart = targetPart;
        }

        public override void undo()
        {
            RenderTextureGenerator.ClearTextureCache(_targetPart);
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }

        public override void redo()
        {
            RenderTextureGenerator.ClearTextureCache(_targetPart);
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }
}
