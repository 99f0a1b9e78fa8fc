namespace LDDToLDrawConvert
{
    /// <summary>
    /// An LDD assembly of parts, as kept in the converter's assembly map.
    /// </summary>
    public class Assembly
    {
    }
}
