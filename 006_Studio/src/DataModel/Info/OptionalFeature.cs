/*
 * Lists features that can be switched on or off, numbered from zero in the order declared.
 */
namespace Studio.DataModel.Info
{
    public enum OptionalFeature
    {
        CheckForBrickUpdates,
        CommunityContests,
        InstructionMaker,
        LXFML90Lite,
        Mosaic,
        NewPartsPalette,
        OfficialBricksPalette,
        RedDataParts
    }
}
