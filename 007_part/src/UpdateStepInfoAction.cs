/*
 * Undo record for moving parts into a step, which may be a newly created one. The constructor
 * snapshots the part list of every step the parts came from and of the target step, before the
 * move happens. Undo restores those snapshots and then removes the target step if it was new. Redo
 * reinserts a new step at its recorded index and moves the parts into it again.
 */
using System.Collections.Generic;

public class UpdateStepInfoAction : UndoAction
{
	private Dictionary<LDrawStep, List<LDrawPart>> stepToSubPrimitivesMap;
	private List<LDrawPart> partList;
	private LDrawStep newParentStep;
	private bool isNewStep;
	private LDrawModel parentModel;
	private int index;

	public UpdateStepInfoAction()
	{
		stepToSubPrimitivesMap = new Dictionary<LDrawStep, List<LDrawPart>>();
		partList = new List<LDrawPart>();
	}

	public UpdateStepInfoAction(LDrawStep step, List<LDrawPart> partList) : this()
	{
		this.newParentStep = step;
		foreach (LDrawPart part in partList)
		{
			// Each source step is captured only once, and only its LDrawPart children are kept.
			// This must run before the parts are moved, or the snapshot would show the state after
			// the move.
			if (!stepToSubPrimitivesMap.ContainsKey(part.ParentStep))
			{
				stepToSubPrimitivesMap.Add(part.ParentStep, new List<LDrawPart>());
				foreach (LDrawPrimitive primitive in part.ParentStep.SubPrimitives)
				{
					if (primitive is LDrawPart)
					{
						stepToSubPrimitivesMap[part.ParentStep].Add(primitive as LDrawPart);
					}
				}
			}
			this.partList.Add(part);
		}

		// The target step is captured too, so undo can restore its original contents.
		if (!stepToSubPrimitivesMap.ContainsKey(step))
		{
			stepToSubPrimitivesMap.Add(step, new List<LDrawPart>());
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if (primitive is LDrawPart)
				{
					stepToSubPrimitivesMap[step].Add(primitive as LDrawPart);
				}
			}
		}
	}

	public UpdateStepInfoAction(LDrawStep step, List<LDrawPart> partList, bool isNewStep) : this(step, partList)
	{
		this.isNewStep = isNewStep;
		this.parentModel = step.ParentModel;
		// The position in the parent model's step list is recorded so that redo can reinsert the
		// step at the same place.
		this.index = step.ParentModel.Steps.IndexOf(step);
	}

	public override void undo()
	{
		setEditingPart();

		// With no moved parts, neither undo nor redo does anything, not even removing or inserting
		// a step.
		if (partList.Count == 0)
		{
			return;
		}

		foreach (LDrawStep step in stepToSubPrimitivesMap.Keys)
		{
			BLStudioWrapper.Instance.updateStepInfo(step, stepToSubPrimitivesMap[step], false);
		}

		// The new step is removed only after the parts have been restored to their old steps.
		if (isNewStep)
		{
			BLStudioWrapper.Instance.removeStep(newParentStep, false);
		}
	}

	public override void redo()
	{
		setEditingPart();

		if (partList.Count == 0)
		{
			return;
		}

		// The new step has to exist in the model again before the parts can be moved into it.
		if (isNewStep)
		{
			BLStudioWrapper.Instance.insertStep(BLStudio.Instance.LoadedFile, parentModel, index, newParentStep, false, true);
		}
		BLStudioWrapper.Instance.updateStepInfo(newParentStep, partList, false);
	}
}
