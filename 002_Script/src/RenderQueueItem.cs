/*
 * Holds one render job, built from either a RenderInfo or a PovExporter, along with its copy
 * state, file and texture. Each status change notifies onChangeStatus.
 */
using Script.GuidedShoot;
public class RenderQueueItem
{
    public bool IsLdrawCopied = false;
    public bool IsRenderInputFormatCreated = false;
    private RenderStatus m_queueItemStatus = RenderStatus.READY;
    public OnChangeStatusDelegate onChangeStatus;

    public RenderInfo RenderInfo { get; set; }
    public PovExporter PovExporter { get; set; }
    public LDrawFile LDrawFile { get; set; }
    public string LDrawFilePath { get; set; }
    public UnityEngine.Texture2D CachedTexture { get; set; }

    /// <summary>
    /// Assigning through this property always notifies with shouldFlush set to true.
    /// </summary>
    public RenderStatus QueueItemStatus
    {
        get => m_queueItemStatus;
        set
        {
            m_queueItemStatus = value;
            onChangeStatus?.Invoke(true);
        }
    }
    /// <summary>
    /// This lets the caller choose the flush flag that goes with the status change.
    /// </summary>
    public void SetQueueItemStatus(RenderStatus status, bool shouldFlush)
    {
        m_queueItemStatus = status;
        onChangeStatus?.Invoke(shouldFlush);
    }

    private RenderQueueItem()
    {
        this.LDrawFile = null;
        LDrawFilePath = null;
    }
    public RenderQueueItem(RenderInfo info) : this()
    {
        this.RenderInfo = info;
        this.PovExporter = null;
    }
    public RenderQueueItem(PovExporter povExporter) : this()
    {
        this.RenderInfo = null;
        this.PovExporter = povExporter;
    }

    /// <summary>
    /// A job is treated as animation only when RenderInfo's config says so. Jobs built from a
    /// PovExporter always report POVRay.
    /// </summary>
    public RenderPref.RendererT RendererType
    {
        get
        {
            if (this.RenderInfo != null)
                return RenderInfo.config.IsAnim ? RenderPref.RendererT.POVRayAnimation : RenderPref.RendererT.POVRay;
            else
                return RenderPref.RendererT.POVRay;
        }
    }

    public delegate void OnChangeStatusDelegate(bool shouldFlush);
    public delegate void VoidDelegate();
}
