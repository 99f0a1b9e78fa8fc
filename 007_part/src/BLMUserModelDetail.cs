/// <summary>
/// A gallery model's page: the listed fields, its file name, counts, pictures, text and creator.
/// </summary>
public class BLMUserModelDetail : BLMUserModelBasic
{
    public string strModelFileName;
    public long? udtPublish;
    public int nDownCnt;
    public int nItemsCnt;
    public int nLotsCnt;
    public int nColorsCnt;
    public BLMUserModelContent[] arrContents;
    public BLMImageWithThumb[] arrImages;
    public BLMUserBuilder dmUserBuilder;
}
