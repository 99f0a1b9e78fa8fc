/// <summary>
/// A user of the older online API.
/// </summary>
public class BLMUser
{
    public string skUsername;
}
