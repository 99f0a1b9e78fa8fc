/// <summary>
/// A text part of a gallery model's page, HTML-escaped.
/// </summary>
public class BLMUserModelContent
{
    public string strDescription;
}
