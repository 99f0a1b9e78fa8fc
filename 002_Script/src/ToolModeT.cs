/// <summary>
/// The build-mode tool in use.
/// </summary>
public enum ToolModeT
{
    Select,
    Move,
    Hinge,
    Clone,
    Hide,
    ConnectTool,
    PaintBucket,
    EyeDropper,
    Ruler,
}
