/// <summary>
/// Something the user can give a name of their own; null means no custom name.
/// </summary>
public interface IRenameable
{
    string CustomName { get; set; }
}
