/*
 * Downloads a FileRequest's HTTP message to a file as a stream, using one HttpClient shared by all
 * calls, and returns the status code wrapped in a FileResponse.
 */
using System;
using System.IO;
using System.Net.Http;
using Cysharp.Threading.Tasks;

namespace PriviNex.Studio.PriviNexAPI.ExtensionMethod
{
    public static class FileRequestExtension
    {
        /// <summary>
        /// Static and shared, so repeated downloads reuse one client instead of creating one per
        /// call.
        /// </summary>
        private static readonly HttpClient s_Client = new HttpClient();

        /// <summary>
        /// Sends the request and writes the body to the destination, reporting progress from 0 to 1
        /// when the size is known. Nothing is written when the status is not a success.
        /// </summary>
        public static async UniTask<FileResponse> SendRequestForFileAsync(this FileRequest request, string destinationPath, IProgress<float> progress = null)
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // below instead of being buffered whole.
            using var response = await s_Client.SendAsync(request.Message, HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
            {
                return new FileResponse((int)response.StatusCode);
            }

            // -1 when the server sends no length, in which case progress is reported only as the
            // final 1.
            long total = response.Content.Headers.ContentLength ?? -1;
            // Creates the destination's folder first, and File.Create then overwrites any existing
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath)));
            await using (var input = await response.Content.ReadAsStreamAsync())
            await using (var output = File.Create(destinationPath))
            {
                // Copies in 81920-byte chunks. E.g. for a 200000-byte body whose reads fill the
                // buffer, progress reports about 0.41, 0.82 and 1, then the final 1.
                var buffer = new byte[81920];
                long written = 0;
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await output.WriteAsync(buffer, 0, read);
                    written += read;
                    if (total > 0)
                    {
                        progress?.Report((float)written / total);
                    }
                }
            }

            // Reported after the streams are disposed, so 1 means the file is complete and closed.
            progress?.Report(1f);
            return new FileResponse((int)response.StatusCode);
        }
    }
}
