using System;
using Cysharp.Threading.Tasks;
using PartnerTool.PartnerToolBackend.Models;

namespace PartnerTool.PartnerToolBackend
{
    /// <summary>
    /// The partner tool backend: the link to the latest official bricks database, and downloads.
    /// </summary>
    public interface IPartnerToolApi
    {
        UniTask<bool> DownloadFileAsync(string url, string destinationPath, IProgress<float> progress = null);

        UniTask<PartnerFileDownloadLink> GetBrickDatabaseFileLinkAsync();
    }
}
