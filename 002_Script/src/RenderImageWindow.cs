/// <summary>
/// The render window. Its renderer is in no file of the first commit.
/// </summary>
public class RenderImageWindow
{
    public static void AddToQueue()
    {
    }
}
