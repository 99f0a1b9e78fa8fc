using System;
using System.Collections.Generic;
using Script.Services;
using Studio.Application.Signals.FileState;
using Zenject;

/// <summary>
/// The open files, in the order their tabs stand. Closing the last one clears the loaded file;
/// closing another makes the last remaining file the loaded one. The tab bar follows the list.
/// </summary>
public class TabbarManager
{
    public static TabbarManager Instance { get; private set; }

    private readonly ILoadedFileServiceSetter _loadedFileServiceSetter;
    private readonly SignalBus _signalBus;
    private int _untitledCount;

    public TabbarManager(ILoadedFileServiceSetter loadedFileServiceSetter, SignalBus signalBus)
    {
        Instance = this;
        _loadedFileServiceSetter = loadedFileServiceSetter;
        _signalBus = signalBus;
    }

    public event Action<LDrawFile> onAdded;

    public event Action<LDrawFile> onRemoved;

    public List<LDrawFile> OpenedLDrawFileList { get; } = new List<LDrawFile>();

    public List<LDrawFile> tabbedLDrawFileList => OpenedLDrawFileList;

    public LDrawFile currentOpeningLDrawFile { get; set; }

    public string NewUntitledFileName()
    {
        _untitledCount++;
        return _untitledCount == 1 ? "Untitled Model.io" : "Untitled Model " + _untitledCount + ".io";
    }

    public void AddLDrawFile(LDrawFile file)
    {
        if (!OpenedLDrawFileList.Contains(file))
        {
            OpenedLDrawFileList.Add(file);
            onAdded?.Invoke(file);
        }

        currentOpeningLDrawFile = file;
    }

    public void RemoveLDrawFile(LDrawFile file)
    {
        if (OpenedLDrawFileList.Remove(file))
        {
            onRemoved?.Invoke(file);
        }

        if (currentOpeningLDrawFile == file)
        {
            currentOpeningLDrawFile = OpenedLDrawFileList.Count > 0 ? OpenedLDrawFileList[OpenedLDrawFileList.Count - 1] : null;
        }
    }

    /// <summary>
    /// Where a closed tab ends: the file leaves the list and the last remaining file, if any, becomes
    /// the loaded one.
    /// </summary>
    public void CloseLDrawFile(LDrawFile file)
    {
        if (!OpenedLDrawFileList.Contains(file))
            return;

        RemoveLDrawFile(file);
        _signalBus.TryFire(new FileClosedSignal(file.FilePath));
        if (OpenedLDrawFileList.Count == 0)
        {
            _loadedFileServiceSetter.ClearLoadedFile();
            _signalBus.TryFire(new AllFilesClosedSignal());
        }
        else
        {
            ActivateLDrawFile(OpenedLDrawFileList[OpenedLDrawFileList.Count - 1]);
        }
    }

    public void ActivateLDrawFile(LDrawFile file)
    {
        currentOpeningLDrawFile = file;
        _loadedFileServiceSetter.SetLoadedFile(file);
    }
}
