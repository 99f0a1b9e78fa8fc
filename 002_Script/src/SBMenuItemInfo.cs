/// <summary>
/// What a submenu item shows: its text, or a divider, and whether it stands apart (such as "New Palette...").
/// </summary>
public class SBMenuItemInfo
{
    public string Text;
    public bool IsDivider;
    public bool IsSpecial;
    public string Value;

    public SBMenuItemInfo(string text, bool isDivider, bool isSpecial)
    {
        Text = text;
        IsDivider = isDivider;
        IsSpecial = isSpecial;
    }
}
