using System.Collections.Generic;

/// <summary>
/// Steps of a sub-model shown beside the step that places it, with how many copies it places.
/// </summary>
public class Ins_CallOutItemData
{
    private readonly List<Ins_StepItemData> m_steps;

    public Ins_CallOutItemData(Ins_StepItemData parentStep, List<Ins_StepItemData> steps, int multiplier)
    {
        ParentStepItemData = parentStep;
        m_steps = new List<Ins_StepItemData>(steps);
        MultiplierValue = multiplier;
    }

    public Ins_StepItemData ParentStepItemData { get; private set; }

    public int MultiplierValue { get; set; }

    /// <summary>
    /// The first step of the outermost sub-model in the callout: of its linked steps, the first
    /// with the shortest access path.
    /// </summary>
    public Ins_SerializedLDrawStep RootSerializedLDrawStep
    {
        get
        {
            Ins_SerializedLDrawStep root = null;
            foreach (var step in m_steps)
            {
                if (step.SerializedStep != null && (root == null || step.SerializedStep.AccessPath.Count < root.AccessPath.Count))
                {
                    root = step.SerializedStep;
                }
            }
            return root;
        }
    }

    public List<Ins_StepItemData> GetCalloutSteps()
    {
        return m_steps;
    }

    public void RemoveFromParentStep()
    {
        ParentStepItemData?.RemoveCallout(this);
        ParentStepItemData = null;
    }
}
