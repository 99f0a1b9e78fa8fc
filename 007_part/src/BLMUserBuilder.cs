/// <summary>
/// The creator of a gallery model.
/// </summary>
public class BLMUserBuilder
{
    public BLMUser dmUser;
}
