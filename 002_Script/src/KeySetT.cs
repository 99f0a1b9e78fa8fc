/// <summary>
/// What a set of direction keys (arrows or WASD) does to the selection.
/// </summary>
public enum KeySetT
{
    Move,
    Rotate,
}
