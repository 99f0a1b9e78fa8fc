/// <summary>
/// Marks an item that can stand collapsed in a list.
/// </summary>
public interface ICollapsable
{
}
