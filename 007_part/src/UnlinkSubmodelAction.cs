/// <summary>
/// Undo record for moving one part between two models. Undo links the part back to oldModel and
/// redo links it to newModel, each through BLStudioWrapper after setEditingPart.
/// </summary>
public class UnlinkSubmodelAction : UndoAction
{
	private LDrawModel oldModel;
	private LDrawModel newModel;
	private LDrawPart part;

	public UnlinkSubmodelAction()
	{
	}

	public UnlinkSubmodelAction(LDrawPart part, LDrawModel oldModel, LDrawModel newModel) : this()
	{
		this.oldModel = oldModel;
		this.newModel = newModel;
		this.part = part;
	}

	public override void undo()
	{
		setEditingPart();
		BLStudioWrapper.Instance.linkAPartToSubModel(part, oldModel, false);
	}

	public override void redo()
	{
		setEditingPart();
		BLStudioWrapper.Instance.linkAPartToSubModel(part, newModel, false);
	}
}
