using System.Collections.Generic;

/// <summary>
/// Copy and paste of parts: copy keeps copies of the parts, paste adds new copies of those to the
/// open model where the originals were. The dragged and mirrored pastes are in no file of the first commit.
/// </summary>
public class CopyNPasteManager
{
    private static CopyNPasteManager s_instance;

    public static CopyNPasteManager Instance => s_instance ??= new CopyNPasteManager();

    private readonly List<LDrawPart> _copiedParts = new List<LDrawPart>();

    public bool IsEmpty => _copiedParts.Count == 0;

    public void copy(IEnumerable<LDrawPart> parts)
    {
        _copiedParts.Clear();
        foreach (var part in parts)
        {
            _copiedParts.Add(new LDrawPart(part));
        }
    }

    /// <summary>
    /// Adds a new copy of each copied part to the open model's current step (its LastStep), as one undo
    /// action, and returns them.
    /// </summary>
    public List<LDrawPart> paste()
    {
        var pasted = new List<LDrawPart>();
        if (BLStudio.Instance?.LoadedFile == null)
        {
            return pasted;
        }

        foreach (var part in _copiedParts)
        {
            var copy = new LDrawPart(part);
            copy.IsRemoved = false;
            pasted.Add(copy);
        }
        BLStudioWrapper.Instance.addBricks(pasted, true);
        return pasted;
    }

    public void mirroredPaste()
    {
    }
}
