/// <summary>
/// Parts that are placed as a pair; GameWorld creates it at start.
/// </summary>
public class CoupledBrickManager
{
    private static CoupledBrickManager s_instance;

    public static CoupledBrickManager Instance => s_instance ??= new CoupledBrickManager();
}
