using System.Collections.Generic;
using System.Linq;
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
    private readonly Script.Services.IStudioFileInfoService _studioFileInfoService;

    public BLStudioWrapper(BLStudio blStudio, SignalBus signalBus, Script.Services.IStudioFileInfoService studioFileInfoService)
    {
        Instance = this;
        _blStudio = blStudio;
        _signalBus = signalBus;
        _studioFileInfoService = studioFileInfoService;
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

    public void removeBricks(List<LDrawPart> parts, bool isAddUndoAction, bool isNotify = true, bool isForced = false)
    {
        foreach (var part in parts.ToArray())
        {
            removeBrick(part, isAddUndoAction);
        }
    }

    public void addBrick(LDrawPart part)
    {
        _blStudio.addBrick(part);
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
    /// Makes a new sub-model of the loaded file from the parts, which keep their places: one part
    /// showing the new sub-model takes the place of the first of them.
    /// </summary>
    public LDrawPart createSubmodel(List<LDrawPart> parts)
    {
        if (parts.Count == 0)
            return null;

        var file = _blStudio.LoadedFile;
        var model = new LDrawModel();
        model.FileName = file.NewSubModelName("Submodel.ldr");
        model.Description = model.FileName;
        model.IsParsed = true;
        var modelStep = new LDrawStep();
        model.addStep(modelStep);
        file.AddSubModel(model, true);

        var first = parts[0];
        var step = first.ParentStep;
        var index = step.SubPrimitives.IndexOf(first);
        var subModelPart = new LDrawPart(model.FileName);
        subModelPart.ColorCode = 16;
        subModelPart.TransformMatrix = UnityEngine.Matrix4x4.identity;
        foreach (var part in parts.ToArray())
        {
            removeBrick(part, false);
            part.ParentStep = modelStep;
            modelStep.SubPrimitives.Add(part);
        }

        model.notifyModified();
        insertBrick(step, subModelPart, index, false, true);
        return subModelPart;
    }

    /// <summary>
    /// Puts the parts of the sub-model the part shows in the part's place, each moved by the
    /// part's transform; with keepSubModelPart the sub-model part stays as well.
    /// </summary>
    public void partsOutSubmodel(LDrawPart subModelPart, bool isAddUndoAction, bool keepSubModelPart, bool isNotify)
    {
        var step = subModelPart.ParentStep;
        var model = subModelPart.Model;
        if (step == null || model == null)
            return;

        var index = step.SubPrimitives.IndexOf(subModelPart);
        foreach (var modelStep in model.Steps)
        {
            foreach (var part in modelStep.SubParts.ToList())
            {
                var copy = new LDrawPart(part);
                copy.TransformMatrix = subModelPart.TransformMatrix * part.TransformMatrix;
                if (copy.ColorCode == 16)
                {
                    copy.ColorCode = subModelPart.ColorCode;
                }
                insertBrick(step, copy, ++index, false, isNotify);
            }
        }

        if (!keepSubModelPart)
        {
            removeBrick(subModelPart, false);
        }
    }

    public void partsOutSubmodels(List<LDrawPart> subModelParts, bool isAddUndoAction, bool keepSubModelParts, bool isNotify)
    {
        foreach (var part in subModelParts.ToArray())
        {
            partsOutSubmodel(part, isAddUndoAction, keepSubModelParts, isNotify);
        }
    }

    /// <summary>
    /// Links the selected sub-model parts: each shows the sub-model of the first of them.
    /// </summary>
    public void linkSelectingSubModels(bool isAddUndoAction)
    {
        var parts = SelectionManager.Instance.SortedSelectingList.FindAll(p => p.Model != null && p.Model.IsUserLevelSubModel);
        if (parts.Count < 2)
            return;

        foreach (var part in parts.Skip(1))
        {
            if (part.Model != parts[0].Model)
            {
                linkAPartToSubModel(part, parts[0].Model, isAddUndoAction);
            }
        }
    }

    /// <summary>
    /// Moves the selection so that the head part stands at the position given; the other selected
    /// parts keep their places relative to it.
    /// </summary>
    public void translateSelectingBricks(LDrawPart headPart, UnityEngine.Vector3 position, bool isAddUndoAction, bool isNotify)
    {
        var move = UnityEngine.Matrix4x4.Translate(position - headPart.Position);
        Transform(SelectionManager.Instance.SelectingList.Count > 0 ? SelectionManager.Instance.SelectingList : new List<LDrawPart> { headPart }, move);
    }

    /// <summary>
    /// Turns the parts by degree around the axis through the pivot.
    /// </summary>
    public void rotateBricks(List<LDrawPart> parts, UnityEngine.Vector3 axis, float degree, UnityEngine.Vector3 pivot, bool isAddUndoAction, bool isNotify)
    {
        var turn = UnityEngine.Matrix4x4.Translate(pivot) * UnityEngine.Matrix4x4.Rotate(UnityEngine.Quaternion.AngleAxis(degree, axis)) *
                   UnityEngine.Matrix4x4.Translate(-pivot);
        Transform(parts, turn);
    }

    /// <summary>
    /// Moves each selected part along one axis to the place of the one farthest in the direction
    /// (top is up, which is -y in LDraw), keeping the other coordinates.
    /// </summary>
    public void AlignSelectingBricks(BLStudio.AlignDirectionT direction, bool isAddUndoAction, bool isNotify)
    {
        var parts = SelectionManager.Instance.SelectingList;
        if (parts.Count < 2)
            return;
        int axis = direction == BLStudio.AlignDirectionT.Left || direction == BLStudio.AlignDirectionT.Right ? 0
            : direction == BLStudio.AlignDirectionT.Top || direction == BLStudio.AlignDirectionT.Bottom ? 1 : 2;
        bool toMax = direction == BLStudio.AlignDirectionT.Right || direction == BLStudio.AlignDirectionT.Bottom ||
                     direction == BLStudio.AlignDirectionT.Near;
        float target = toMax ? parts.Max(p => p.Position[axis]) : parts.Min(p => p.Position[axis]);
        var action = isAddUndoAction ? new TransformBricksAction(parts) : null;
        foreach (var part in parts.ToList())
        {
            var move = UnityEngine.Vector3.zero;
            move[axis] = target - part.Position[axis];
            Transform(new List<LDrawPart> { part }, UnityEngine.Matrix4x4.Translate(move));
        }
        if (action != null)
        {
            action.UpdateToTransform(parts);
            UndoRedoManager.Instance.addAction(action);
        }
    }

    /// <summary>
    /// Starts bending the flexible part.
    /// </summary>
    public void ActivateFlexibleBrick(LDrawPart part)
    {
        FlexibleBrickManager.Instance.ActivateFlexibleBrick(part);
    }

    public void EditAssemblyBrick(LDrawPart part)
    {
    }

    public void snapInSelectedBricks(bool isAddUndoAction, bool isNotify)
    {
    }

    private void Transform(List<LDrawPart> parts, UnityEngine.Matrix4x4 change)
    {
        foreach (var part in parts)
        {
            part.TransformMatrix = change * part.TransformMatrix;
            _blStudio.onTransformPrimitive?.Invoke(part);
            if (part.ParentStep != null)
            {
                Changed(part.ParentStep);
            }
        }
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
    /// Writes the loaded file as LDraw text (for an .io path, a zip with everything LDrawFileLoader reads) to its path,
    /// or to the given one, which it then takes.
    /// </summary>
    public void saveModelToLocalFileSystem(string filePath = null)
    {
        var file = _blStudio.LoadedFile;
        var sourcePath = file.FilePath;
        if (filePath != null)
        {
            file.FilePath = filePath;
        }

        if (file.FilePath.ToLower().EndsWith(".io"))
        {
            // An .io file is a zip holding the model's text (with hidden flags), its info, thumbnail, instruction with
            // its images, reference images and custom parts, as LDrawFileLoader reads them.
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("modelv2.ldr", file.Write(false));
                zip.AddEntry(".info", _studioFileInfoService.WriteFileInfoToString(file.StudioFileInfo));
                if (file.ThumbnailBytes != null)
                {
                    zip.AddEntry("thumbnail.png", file.ThumbnailBytes);
                }
                if (file.InsData != null)
                {
                    file.InsData.ReBuildImageResources();
                    zip.AddEntry("model.ins", file.InsData.write());
                    foreach (var (imageId, imageData) in file.InsData.ImageResources.ImageIdToDataDic)
                    {
                        zip.AddEntry(imageId, imageData);
                    }
                }
                if (file.ReferenceImages.Count > 0)
                {
                    // The engine's vectors and rotations are written by their fields, as they are serialized.
                    zip.AddEntry("referenceImages.json", Newtonsoft.Json.JsonConvert.SerializeObject(file.ReferenceImages,
                        new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver { IgnoreSerializableAttribute = false } }));
                    foreach (var image in file.ReferenceImages)
                    {
                        zip.UpdateEntry("ReferenceImages/" + image.ImageName, image.TextureData);
                    }
                }
                // The program has no writer for custom parts' connectivity and colliders: they are taken from the
                // .io file the model was read from.
                if (sourcePath != null && sourcePath.ToLower().EndsWith(".io") && System.IO.File.Exists(sourcePath))
                {
                    using (var source = Ionic.Zip.ZipFile.Read(sourcePath))
                    {
                        foreach (var entry in source.Entries.Where(e => e.FileName.StartsWith("CustomParts") && !e.IsDirectory))
                        {
                            var stream = new System.IO.MemoryStream();
                            entry.Extract(stream);
                            zip.AddEntry(entry.FileName, stream.ToArray());
                        }
                    }
                }
                zip.Save(file.FilePath);
            }
        }
        else
        {
            System.IO.File.WriteAllText(file.FilePath, file.Write());
        }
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
