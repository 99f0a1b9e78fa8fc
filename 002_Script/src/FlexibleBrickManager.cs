/// <summary>
/// Edits of flexible parts (hoses, chains) bent through their control points.
/// </summary>
public class FlexibleBrickManager
{
    private static FlexibleBrickManager s_Instance;

    public static FlexibleBrickManager Instance => s_Instance ??= new FlexibleBrickManager();

    /// <summary>
    /// A bent part is a generated sub-model whose segments carry the connections; the part reads
    /// them from the segments after this call, so each segment's cached list is dropped here and
    /// rebuilt for the current bend.
    /// </summary>
    public void generateConnectivityForFlexibleBrick(LDrawPart part)
    {
        foreach (LDrawStep step in part.Model.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart segment && segment.Model != null)
                {
                    segment.ConnectivityList = null;
                }
            }
        }
    }
}
