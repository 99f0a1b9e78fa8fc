/// <summary>
/// The axis direction a cell's surface faces.
/// </summary>
public enum NormalDirectionT
{
    None,
    XPlus,
    XMinus,
    YPlus,
    YMinus,
    ZPlus,
    ZMinus
}
