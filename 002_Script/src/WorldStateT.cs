/// <summary>
/// What a cell of the voxel world holds.
/// </summary>
public enum WorldStateT
{
    Empty,
    Surface
}
