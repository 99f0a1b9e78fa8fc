// Stand-in backend's entry point: `dotnet run -- [port]` (default 5180) serves http://127.0.0.1:<port>/api/
// until stopped.
using System;
using System.IO;
using System.Threading;

namespace Studio.Stubs.Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5180;
            using var server = new BackendServer(port, Path.Combine(AppContext.BaseDirectory, "BackendData"));
            server.Start();
            Console.WriteLine($"Stand-in backend on http://127.0.0.1:{port}/api/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
