using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The gallery calls of the older online API (see PriviNexAPIClient). The list filters are the codes of
/// HomeScreenPref's enums; a sort order of 1 is descending.
/// </summary>
public class PriviNexAPIForGallery
{
    private static PriviNexAPIForGallery s_Instance;

    public static PriviNexAPIForGallery Instance => s_Instance ??= new PriviNexAPIForGallery();

    public long ServerCurrentTick => PriviNexAPIClient.Instance.ServerCurrentTick;

    /// <summary>
    /// The pages asked for, by page number; null when a request fails.
    /// </summary>
    public Dictionary<int, BLMUserModelList> GetModelList(List<int> pages, int pageSize, int sortType, int sortOrder,
        int publishedFilter, int visibilityFilter, int categoryFilter, string textFilter, int idUser)
    {
        var result = new Dictionary<int, BLMUserModelList>();
        try
        {
            foreach (var page in pages)
            {
                result[page] = PriviNexAPIClient.Instance.Send(HttpMethod.Get, string.Format(
                    "models?page={0}&pageSize={1}&sortType={2}&sortOrder={3}&published={4}&visibility={5}&category={6}&text={7}&idUser={8}",
                    page, pageSize, sortType, sortOrder, publishedFilter, visibilityFilter, categoryFilter,
                    Uri.EscapeDataString(textFilter ?? string.Empty), idUser)).ToObject<BLMUserModelList>();
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Gallery list: " + ex.Message);
            return null;
        }

        return result;
    }

    /// <summary>
    /// All of the signed-in user's models of the publish status ("studio-gallery", "unpublished"); null when the
    /// request fails.
    /// </summary>
    public BLMUserModelList GetMyModelList(int sortType, int sortOrder, string publishStatus)
    {
        try
        {
            return PriviNexAPIClient.Instance.Send(HttpMethod.Get, string.Format("models/mine?sortType={0}&sortOrder={1}&status={2}",
                sortType, sortOrder, Uri.EscapeDataString(publishStatus))).ToObject<BLMUserModelList>();
        }
        catch (Exception ex)
        {
            Debug.LogWarning("My models: " + ex.Message);
            return null;
        }
    }

    public BLMUserModelDetail GetModelDetail(int idModel)
    {
        return PriviNexAPIClient.Instance.Send(HttpMethod.Get, "models/" + idModel).ToObject<BLMUserModelDetail>();
    }

    /// <summary>
    /// Counts a view of the model, without waiting for the answer.
    /// </summary>
    public void GetModelDetail_Async(int idModel)
    {
        Task.Run(() => PriviNexAPIClient.Instance.Send(HttpMethod.Post, "models/" + idModel + "/view"));
    }

    /// <summary>
    /// Likes the model, or takes the like back, without waiting for the answer.
    /// </summary>
    public void ToggleLike(int idModel)
    {
        Task.Run(() => PriviNexAPIClient.Instance.Send(HttpMethod.Put, "models/" + idModel + "/like"));
    }

    public byte[] DownloadData(string url)
    {
        return PriviNexAPIClient.Instance.DownloadData(url);
    }

    /// <summary>
    /// Saves the model's .io file at path.
    /// </summary>
    public void DownloadIOFile(int idModel, string path)
    {
        var url = (string)PriviNexAPIClient.Instance.Send(HttpMethod.Get, "models/" + idModel + "/download-url")["url"];
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, DownloadData(url));
    }
}
