/// <summary>
/// A part tile of the building palette (BrickTexture).
/// </summary>
public interface IBrickTexture
{
}
