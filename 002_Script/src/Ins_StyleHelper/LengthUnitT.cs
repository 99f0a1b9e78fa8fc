namespace Ins_StyleHelper
{
    /// <summary>
    /// The units page sizes and margins are shown in.
    /// </summary>
    public enum LengthUnitT
    {
        Millimeters,
        Inches,
        Pixels,
    }
}
