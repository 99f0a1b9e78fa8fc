/// <summary>
/// The queue of render jobs. Loading a file pauses it; GameWorld resumes it once the file is fully
/// loaded.
/// </summary>
public class RenderManager
{
    private static RenderManager s_instance;

    public static RenderManager Instance => s_instance ??= new RenderManager();

    /// <summary>
    /// The saved camera presets of the render window, by name; read from the presets file when the manager is made.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, RenderCameraConfig> m_RendererConfigDic_Camera = RenderCameraConfig.LoadPresets(PresetsFilePath);

    private static string PresetsFilePath => System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "RenderCameraPresets.json");

    public void SavePresets()
    {
        RenderCameraConfig.SavePresets(PresetsFilePath, m_RendererConfigDic_Camera);
    }

    public bool IsQueuePausedByFileLoad { get; set; }

    public bool IsQueuePaused { get; private set; }

    public void PauseQueueByFileLoad()
    {
        IsQueuePausedByFileLoad = true;
        IsQueuePaused = true;
    }

    /// <summary>
    /// Resumes the queue unless something still holds it paused.
    /// </summary>
    public void CheckAndResume_PauseQueueBy()
    {
        if (!IsQueuePausedByFileLoad)
        {
            IsQueuePaused = false;
        }
    }

    public void terminate()
    {
        IsQueuePaused = true;
    }
}
