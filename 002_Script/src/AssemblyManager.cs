/// <summary>
/// The assembly part being edited in place, if any.
/// </summary>
public class AssemblyManager
{
    private static AssemblyManager s_instance;

    public static AssemblyManager Instance => s_instance ??= new AssemblyManager();

    public LDrawPart EditingPart { get; set; }
}
