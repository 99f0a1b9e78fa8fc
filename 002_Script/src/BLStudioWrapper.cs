using System.Collections.Generic;
using Script.StudioZenject.Signals.Model;
using Zenject;

/// <summary>
/// Edits of the open model that keep the scene in step: each change to a step's parts fires the
/// signal GameWorld turns into added or removed objects. Some files call it BelleMexWrapper. The
/// callers that record undo actions do so themselves; the flags they pass are kept for them.
/// </summary>
public class BLStudioWrapper
{
    public static BLStudioWrapper Instance { get; private set; }

    private readonly BLStudio _blStudio;
    private readonly SignalBus _signalBus;

    public BLStudioWrapper(BLStudio blStudio, SignalBus signalBus)
    {
        Instance = this;
        _blStudio = blStudio;
        _signalBus = signalBus;
    }

    public void openModelByPath(string path, bool setToModified)
    {
        _blStudio.openModelByPath(path, setToModified);
    }

    /// <summary>
    /// Puts the part into the step at index (past the end appends).
    /// </summary>
    public void insertBrick(LDrawStep step, LDrawPart part, int index, bool isAddUndoAction, bool isNotify)
    {
        part.ParentStep = step;
        if (index < 0 || index > step.SubPrimitives.Count)
        {
            index = step.SubPrimitives.Count;
        }

        step.SubPrimitives.Insert(index, part);
        Changed(step);
        _signalBus.TryFire(new PrimitivesAddedSignal(step, new LDrawPrimitive[] { part }));
    }

    public void removeBrick(LDrawPart part, bool isAddUndoAction)
    {
        var step = part.ParentStep;
        if (step == null || !step.SubPrimitives.Remove(part))
            return;

        Changed(step);
        _signalBus.TryFire(new PrimitivesRemovedSignal(step, new LDrawPrimitive[] { part }));
    }

    public void removeBricks(List<LDrawPart> parts, bool isAddUndoAction, bool isNotify, bool isForced)
    {
        foreach (var part in parts.ToArray())
        {
            removeBrick(part, isAddUndoAction);
        }
    }

    public void changeBrickColor(LDrawPart part, int colorCode)
    {
        part.ColorCode = colorCode;
        if (part.ParentStep != null)
        {
            Changed(part.ParentStep);
        }
        _signalBus.TryFire(new PrimitivesColorChangedSignal(part.ParentStep, new LDrawPrimitive[] { part }));
    }

    /// <summary>
    /// Gives each part the colour at the same place in colorCodes; with ignoreEmptyColor a part
    /// whose colour is unknown (negative) keeps its own.
    /// </summary>
    public void changeBricksColor(List<LDrawPart> parts, List<int> colorCodes, bool ignoreEmptyColor = false)
    {
        for (int i = 0; i < parts.Count; i++)
        {
            if (ignoreEmptyColor && colorCodes[i] < 0)
            {
                continue;
            }
            changeBrickColor(parts[i], colorCodes[i]);
        }
    }

    /// <summary>
    /// The part now shows the given model (a sub-model or the model it was unlinked from).
    /// </summary>
    public void linkAPartToSubModel(LDrawPart part, LDrawModel model, bool isAddUndoAction)
    {
        var step = part.ParentStep;
        _signalBus.TryFire(new PrimitivesRemovedSignal(step, new LDrawPrimitive[] { part }));
        part.PartName = model.FileName;
        part.Model = model;
        Changed(step);
        _signalBus.TryFire(new PartsModelChangedSignal(step, new[] { part }));
        _signalBus.TryFire(new PrimitivesAddedSignal(step, new LDrawPrimitive[] { part }));
    }

    /// <summary>
    /// Moves the parts into the step, each from the step it was in, and orders them in the step as
    /// in the list.
    /// </summary>
    public void updateStepInfo(LDrawStep step, List<LDrawPart> parts, bool isAddUndoAction)
    {
        foreach (var part in parts)
        {
            if (part.ParentStep != step)
            {
                removeBrick(part, false);
                insertBrick(step, part, step.SubPrimitives.Count, false, true);
            }
        }

        // Parts of the list take the places the list's parts hold in the step, in list order.
        var slots = new List<int>();
        for (var i = 0; i < step.SubPrimitives.Count; i++)
        {
            if (step.SubPrimitives[i] is LDrawPart p && parts.Contains(p))
                slots.Add(i);
        }

        var ordered = parts.FindAll(p => p.ParentStep == step);
        for (var i = 0; i < slots.Count && i < ordered.Count; i++)
        {
            step.SubPrimitives[slots[i]] = ordered[i];
        }
    }

    /// <summary>
    /// Takes the step out of its model; its parts leave the scene.
    /// </summary>
    public void removeStep(LDrawStep step, bool isAddUndoAction)
    {
        var model = step.ParentModel;
        if (model == null)
            return;

        model.removeStep(step);
        model.notifyModified();
        _signalBus.TryFire(new PrimitivesRemovedSignal(step, step.SubPrimitives.ToArray()));
    }

    public void insertStep(LDrawFile file, LDrawModel model, int index, LDrawStep step, bool isAddUndoAction, bool isNotify)
    {
        model.insertStep(index, step);
        model.notifyModified();
        if (step.SubPrimitives.Count > 0)
        {
            _signalBus.TryFire(new PrimitivesAddedSignal(step, step.SubPrimitives.ToArray()));
        }
    }

    /// <summary>
    /// Writes the loaded file as LDraw text to its path, or to the given one, which it then takes.
    /// </summary>
    public void saveModelToLocalFileSystem(string filePath = null)
    {
        var file = _blStudio.LoadedFile;
        if (filePath != null)
        {
            file.FilePath = filePath;
        }

        System.IO.File.WriteAllText(file.FilePath, file.Write());
        file.IsModified = false;
    }

    private void Changed(LDrawStep step)
    {
        step.ParentModel?.notifyModified();
        if (_blStudio.LoadedFile != null)
        {
            _blStudio.LoadedFile.IsModified = true;
        }
    }
}
