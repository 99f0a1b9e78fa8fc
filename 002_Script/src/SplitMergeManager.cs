/// <summary>
/// Splits parts into their pieces and merges pieces back. The split and merge tables are in no
/// file of the first commit.
/// </summary>
public class SplitMergeManager
{
    private static SplitMergeManager s_instance;

    public static SplitMergeManager Instance => s_instance ??= new SplitMergeManager();

    public void Split()
    {
    }

    public void Merge(bool isForced)
    {
    }
}
