using System.Collections.Generic;

/// <summary>
/// One step of the instruction, in the order the instruction shows the model's steps (sub-model
/// steps in place). The access path names the parts that place the step's sub-model, outermost
/// first; the main model's steps have none.
/// </summary>
public class Ins_SerializedLDrawStep
{
    public Ins_SerializedLDrawStep(LDrawStep ldrawStep, List<LDrawPart> accessPath)
    {
        LDrawStep = ldrawStep;
        AccessPath = accessPath ?? new List<LDrawPart>();
    }

    public LDrawStep LDrawStep { get; }

    public List<LDrawPart> AccessPath { get; }

    public int Index { get; set; }

    public bool IsForSubModelPreview { get; set; }

    public int SubModelPreviewMultiplier { get; set; } = 1;

    public bool IsAccessPathSame(Ins_SerializedLDrawStep other)
    {
        return other != null && IsAccessPathSame(other.AccessPath);
    }

    public bool IsAccessPathSame(List<LDrawPart> accessPath)
    {
        accessPath ??= new List<LDrawPart>();
        return accessPath.Count == AccessPath.Count && IsAccessPathContain(AccessPath, accessPath);
    }

    /// <summary>
    /// Whether this step's path starts with the other step's path (the other step's sub-model holds
    /// this one).
    /// </summary>
    public bool IsAccessPathContain(Ins_SerializedLDrawStep other)
    {
        return other != null && IsAccessPathContain(AccessPath, other.AccessPath);
    }

    public bool IsAccessPathContainAndNotEq(Ins_SerializedLDrawStep other)
    {
        return IsAccessPathContain(other) && !IsAccessPathSame(other);
    }

    /// <summary>
    /// Whether accessPath starts with rootPath; a missing path is the empty one.
    /// </summary>
    public static bool IsAccessPathContain(List<LDrawPart> accessPath, List<LDrawPart> rootPath)
    {
        int rootCount = rootPath?.Count ?? 0;
        if ((accessPath?.Count ?? 0) < rootCount)
        {
            return false;
        }
        for (int i = 0; i < rootCount; i++)
        {
            if (accessPath[i] != rootPath[i])
            {
                return false;
            }
        }
        return true;
    }
}
