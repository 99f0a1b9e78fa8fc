/// <summary>
/// Copy and paste of parts. The clipboard and the dragged paste are in no file of the first commit.
/// </summary>
public class CopyNPasteManager
{
    private static CopyNPasteManager s_instance;

    public static CopyNPasteManager Instance => s_instance ??= new CopyNPasteManager();

    public void mirroredPaste()
    {
    }
}
