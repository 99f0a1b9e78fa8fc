using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The building steps of a model as the Collada export lays them out.
/// </summary>
public static class ColladaExporter
{
	/// <summary>
	/// The model's steps flattened depth first, as the instructions order them: the steps of a sub-model come just
	/// before the step that places it, which adds no part for it. Each step holds copies of its parts placed by the
	/// given transform combined with those of the sub-models above them; colour 16 takes the placing part's colour.
	/// Steps left without parts are dropped.
	/// </summary>
	public static List<LDrawStep> SerializeSteps(LDrawModel model, Matrix4x4 transform)
	{
		var steps = new List<LDrawStep>();
		SerializeSteps(model, transform, 16, steps);
		return steps;
	}

	private static void SerializeSteps(LDrawModel model, Matrix4x4 transform, int parentColor, List<LDrawStep> steps)
	{
		foreach (LDrawStep step in model.Steps)
		{
			var serializedStep = new LDrawStep();
			foreach (LDrawPart part in step.SubParts)
			{
				Matrix4x4 partTransform = transform * part.TransformMatrix;
				int color = part.ColorCode == 16 ? parentColor : part.ColorCode;
				if (part.Model != null && part.Model.IsUserLevelSubModel)
				{
					SerializeSteps(part.Model, partTransform, color, steps);
					continue;
				}

				var copy = new LDrawPart(part);
				copy.TransformMatrix = partTransform;
				copy.ColorCode = color;
				serializedStep.addSubPrimitive(copy, false);
			}

			if (serializedStep.SubPrimitives.Count > 0)
			{
				steps.Add(serializedStep);
			}
		}
	}
}
