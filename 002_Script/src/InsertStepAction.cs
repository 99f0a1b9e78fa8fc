/// <summary>
/// Records a step put into a model: undo takes it out, redo puts it back at the same index.
/// </summary>
public class InsertStepAction : UndoAction
{
    private readonly LDrawModel model;
    private readonly int index;
    private readonly LDrawStep step;

    public InsertStepAction(LDrawModel model, int index, LDrawStep step)
    {
        this.model = model;
        this.index = index;
        this.step = step;
    }

    public override void undo()
    {
        setEditingPart();
        BLStudioWrapper.Instance.removeStep(step, false);
    }

    public override void redo()
    {
        setEditingPart();
        BLStudioWrapper.Instance.insertStep(BLStudio.Instance.LoadedFile, model, index, step, false, true);
    }
}
