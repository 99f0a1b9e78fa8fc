using System.Collections.Generic;
using System.Linq;
using Script.UndoRedo;

/// <summary>
/// Records hiding or showing parts, each part's own state kept for undo, as the hidden action of
/// selectables does; each change tells the editor's listeners, as the connectivity manager expects.
/// </summary>
public class ChangePartsHiddenAction : ChangeValueUndoAction<LDrawPart, bool>
{
    public ChangePartsHiddenAction(IEnumerable<LDrawPart> parts, bool isHided)
        : base(parts, isHided)
    {
    }

    protected override bool GetValue(LDrawPart item)
    {
        return item.IsHided;
    }

    protected override void SetValue(LDrawPart item, bool value)
    {
        item.IsHided = value;
    }

    public override void undo()
    {
        base.undo();
        Notify();
    }

    public override void redo()
    {
        base.redo();
        Notify();
    }

    private void Notify()
    {
        BLStudio.Instance.onChangeHidePrimitives?.Invoke(InitialValues.Keys.ToList());
        BLStudio.Instance.onPostChangeHide?.Invoke();
        if (BLStudio.Instance.LoadedFile != null)
        {
            BLStudio.Instance.LoadedFile.IsModified = true;
        }
    }
}
