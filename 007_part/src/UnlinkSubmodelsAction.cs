/*
 * Undo record for relinking several parts at once. The three lists are matched by position, so
 * partList[i] goes back to oldModelList[i] on undo and to newModelList[i] on redo. Both model
 * lists must be at least as long as partList.
 */
using System.Collections.Generic;

public class UnlinkSubmodelsAction : UndoAction
{
	private List<LDrawModel> oldModelList;
	private List<LDrawModel> newModelList;
	private List<LDrawPart> partList;

	public UnlinkSubmodelsAction()
	{
	}

	public UnlinkSubmodelsAction(List<LDrawPart> partList, List<LDrawModel> oldModelList, List<LDrawModel> newModelList) : this()
	{
		this.oldModelList = oldModelList;
		this.newModelList = newModelList;
		this.partList = partList;
	}

	public override void undo()
	{
		setEditingPart();

		// Parts are relinked in list order, one wrapper call each.
		for (int i = 0; i < partList.Count; i++)
		{
			BLStudioWrapper.Instance.linkAPartToSubModel(partList[i], oldModelList[i], false);
		}
	}

	public override void redo()
	{
		setEditingPart();

		for (int i = 0; i < partList.Count; i++)
		{
			BLStudioWrapper.Instance.linkAPartToSubModel(partList[i], newModelList[i], false);
		}
	}
}
