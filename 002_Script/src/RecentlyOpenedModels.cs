using System.Collections.Generic;

/// <summary>
/// Paths of the models opened last, oldest first; every change raises onChanged.
/// </summary>
public class RecentlyOpenedModels
{
    public delegate void VoidDelegate();

    public event VoidDelegate onChanged;

    public List<string> RecentlyOpenedModelPathList { get; set; } = new List<string>();

    /// <summary>
    /// Puts the path last, as the newest; a path already listed moves there.
    /// </summary>
    public void AddModel(string path)
    {
        RecentlyOpenedModelPathList.Remove(path);
        RecentlyOpenedModelPathList.Add(path);
        onChanged?.Invoke();
    }

    public void RemoveModel(string path)
    {
        if (RecentlyOpenedModelPathList.Remove(path))
            onChanged?.Invoke();
    }

    public void Clear()
    {
        RecentlyOpenedModelPathList.Clear();
        onChanged?.Invoke();
    }
}
