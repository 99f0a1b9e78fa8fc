/// <summary>
/// The ruler tool of the 3D view. Its measuring view is in no file of the first commit.
/// </summary>
public class RulerTool
{
    public static void Destroy()
    {
    }
}
