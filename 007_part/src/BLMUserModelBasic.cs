/// <summary>
/// A gallery model as the older online API lists it. Dates are milliseconds since 1970 (UTC); statusModel 1 is
/// published, 0 not.
/// </summary>
public class BLMUserModelBasic
{
    public int idModel;
    public string strModelName;
    public int statusModel;
    public bool isMine;
    public bool bDownloadable;
    public bool bIsLiked;
    public int nViewCnt;
    public int nLikesCnt;
    public long udtCreate;
    public BLMImage dmMainImage;
    public BLMImage dmMainThumb;
}
