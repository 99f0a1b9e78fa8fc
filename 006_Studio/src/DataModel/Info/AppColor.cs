namespace Studio.DataModel.Info
{
    /// <summary>
    /// Colours of the program's own drawing (not of bricks): connection markers and part outlines.
    /// </summary>
    public enum AppColor
    {
        Normal,
        Normal_on,
        Key_Color_Outline_Normal,
        Key_Color_Outline_BlackBrick,
        Key_Color_Outline_Transparent
    }
}
