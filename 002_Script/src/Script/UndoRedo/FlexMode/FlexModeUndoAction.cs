/*
 * Base for flexible-brick undo steps. It remembers which flexible brick was active when the step
 * was created, and ActivateFlexMode switches back to that brick only when a different one is
 * active now.
 */
namespace Script.UndoRedo.FlexMode
{
    public abstract class FlexModeUndoAction : UndoAction
    {
        protected readonly FlexibleBrickManager FlexibleBrickManager;
        protected readonly LDrawPart TargetFlexiblePart;

        protected FlexModeUndoAction(FlexibleBrickManager flexibleBrickManager)
        {
            FlexibleBrickManager = flexibleBrickManager;
            TargetFlexiblePart = flexibleBrickManager.ActiveFlexibleBrick;
        }

        protected void ActivateFlexMode()
        {
            if (TargetFlexiblePart != FlexibleBrickManager.ActiveFlexibleBrick)
            {
                FlexibleBrickManager.ActivateFlexibleBrick(TargetFlexiblePart);
            }
        }
    }
}
