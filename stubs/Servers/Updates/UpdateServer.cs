// Stand-in for the program's update server. Listens on 127.0.0.1 only and serves the files under its data
// folder by their path: version files, the new-parts history, replace info, contest info and palettes. A
// folder whose name ends in ".zip" is served as a zip of its contents, built when asked for. In text files
// "{server}" reads as the server's own address.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Studio.Stubs.Updates
{
    public class UpdateServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataDirectory;
        private readonly string _address;

        public UpdateServer(int port, string dataDirectory)
        {
            _dataDirectory = Path.GetFullPath(dataDirectory) + Path.DirectorySeparatorChar;
            _address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(_address + "/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(ListenAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ListenAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var body = context.Request.HttpMethod == "GET" ? Read(context.Request.Url.AbsolutePath) : null;
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>
        /// The content for a request path, or null when the data folder holds nothing there.
        /// </summary>
        private byte[] Read(string requestPath)
        {
            var path = Path.GetFullPath(Path.Combine(_dataDirectory, Uri.UnescapeDataString(requestPath).TrimStart('/')));
            if (!path.StartsWith(_dataDirectory, StringComparison.Ordinal))
            {
                return null;
            }

            if (Directory.Exists(path) && path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return Zip(path);
            }

            if (!File.Exists(path))
            {
                return null;
            }

            var extension = Path.GetExtension(path);
            if (extension == ".zip" || extension == ".dat")
            {
                return File.ReadAllBytes(path);
            }

            return Encoding.UTF8.GetBytes(File.ReadAllText(path).Replace("{server}", _address));
        }

        private static byte[] Zip(string folder)
        {
            using var memory = new MemoryStream();
            using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    var name = Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');
                    using var entry = archive.CreateEntry(name).Open();
                    using var source = File.OpenRead(file);
                    source.CopyTo(entry);
                }
            }

            return memory.ToArray();
        }
    }
}
