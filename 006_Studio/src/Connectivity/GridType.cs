namespace Studio.Connectivity
{
    /// <summary>
    /// A snapping grid; GridExtensions gives its steps in LDraw units.
    /// </summary>
    public enum GridType
    {
        Fine,
        MediumFine,
        Medium,
        Medium_Plate,
        Coarse,
        CoarseX2,
        CoarseX3,
        CoarseX15,
        LDU_20,
        LDU_10,
        LDU_Micro10,
        LDU_Micro40,
    }
}
