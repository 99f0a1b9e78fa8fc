/// <summary>
/// A colour picked in a colour finder or palette, by its LDraw colour code.
/// </summary>
public readonly struct ColorTile
{
    public ColorTile(int ldrawColorCode)
    {
        LDrawColorCode = ldrawColorCode;
    }

    public int LDrawColorCode { get; }
}
