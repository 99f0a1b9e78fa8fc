/// <summary>
/// What a click selects besides the clicked part.
/// </summary>
public enum SelectionModeType
{
    Default,
    Color,
    Type,
    ColorNType,
    Connected,
    Rotate,
}
