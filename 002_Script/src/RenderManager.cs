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

    /// <summary>
    /// The image files of the renders asked for and not written yet; a render adds its path and removes it once
    /// the image is written.
    /// </summary>
    public System.Collections.Generic.List<string> TargetFileNames { get; } = new System.Collections.Generic.List<string>();

    private readonly System.Collections.Generic.Queue<RenderQueueItem> m_queue = new System.Collections.Generic.Queue<RenderQueueItem>();

    private bool m_isQueueRunning;

    /// <summary>
    /// Queues a POV-Ray render; the queue renders one item a frame while it is not paused.
    /// </summary>
    public void AddToQueue(RenderQueueItem item)
    {
        m_queue.Enqueue(item);
        if (!TargetFileNames.Contains(item.PovExporter.Config.filePath))
        {
            TargetFileNames.Add(item.PovExporter.Config.filePath);
        }
        if (!m_isQueueRunning)
        {
            RunQueue().Forget();
        }
    }

    private async Cysharp.Threading.Tasks.UniTaskVoid RunQueue()
    {
        m_isQueueRunning = true;
        while (m_queue.Count > 0)
        {
            await Cysharp.Threading.Tasks.UniTask.Yield();
            if (IsQueuePaused)
            {
                continue;
            }
            RenderQueueItem item = m_queue.Dequeue();
            item.QueueItemStatus = Script.GuidedShoot.RenderStatus.RENDERING;
            PovConfig config = item.PovExporter.Config;
            Renderers.StandInRenderer.Render(config.filePath, config.ImageWidth, config.ImageHeight, config.ImageFormat);
            TargetFileNames.Remove(config.filePath);
            item.QueueItemStatus = Script.GuidedShoot.RenderStatus.DONE;
        }
        m_isQueueRunning = false;
    }

    /// <summary>
    /// Renders a still with the photo-real renderer on the next frame, in the format of the path's extension;
    /// onCompleted is called once the image is written.
    /// </summary>
    public async Cysharp.Threading.Tasks.UniTaskVoid RenderByEyesight(string filePath, int width, int height, RenderQueueItem.VoidDelegate onCompleted)
    {
        if (!TargetFileNames.Contains(filePath))
        {
            TargetFileNames.Add(filePath);
        }
        await Cysharp.Threading.Tasks.UniTask.Yield();
        Renderers.StandInRenderer.Render(filePath, width, height, System.IO.Path.GetExtension(filePath).TrimStart('.'));
        TargetFileNames.Remove(filePath);
        onCompleted?.Invoke();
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
