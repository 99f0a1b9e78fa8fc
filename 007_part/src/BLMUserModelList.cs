/// <summary>
/// One page of gallery models and the count of all that match.
/// </summary>
public class BLMUserModelList
{
    public int nTotalCnt;
    public BLMUserModelBasic[] arrModels;
}
