/*
 * Contract for uploading a model file from a stream under a given name; the upload can be
 * cancelled and returns a ModelUploadResult.
 */
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;

namespace Services.GalleryModelUploader
{
    public interface IGalleryModelUploaderService
    {
        UniTask<ModelUploadResult> UploadModelAsync(Stream streamFile, string modelName, CancellationToken cancellationToken);
    }
}
