using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// The welcome screen's banners, kept in bannerInfo.json in the gallery cache folder (a list of BannerInfo).
/// </summary>
public class BannerInfoManager
{
    private static BannerInfoManager s_Instance;

    public static BannerInfoManager Instance => s_Instance ??= new BannerInfoManager();

    private List<BannerInfo> m_BannerInfoList;

    private static string CachedFilePath => StudioPathInfoManager.CachedGalleryItemDirectory + "bannerInfo.json";

    /// <summary>
    /// The banners whose picture file is there, as UpdateFilterBannerList left them.
    /// </summary>
    public List<BannerInfo> FilteredBannerInfoList { get; private set; }

    public void UpdateFilterBannerList()
    {
        if (m_BannerInfoList == null)
        {
            m_BannerInfoList = File.Exists(CachedFilePath)
                ? JsonConvert.DeserializeObject<List<BannerInfo>>(File.ReadAllText(CachedFilePath))
                : new List<BannerInfo>();
        }

        FilteredBannerInfoList = m_BannerInfoList.FindAll(banner => File.Exists(banner.imagePath));
    }

    public void WriteToCachedFile()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(CachedFilePath));
        File.WriteAllText(CachedFilePath, JsonConvert.SerializeObject(m_BannerInfoList));
    }
}
