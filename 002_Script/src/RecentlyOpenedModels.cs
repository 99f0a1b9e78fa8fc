using System.Collections.Generic;

/// <summary>
/// Paths of the models opened last, oldest first; every change raises onChanged.
/// </summary>
public class RecentlyOpenedModels
{
    public delegate void VoidDelegate();

    public event VoidDelegate onChanged;

    public List<string> RecentlyOpenedModelPathList { get; set; } = new List<string>();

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
