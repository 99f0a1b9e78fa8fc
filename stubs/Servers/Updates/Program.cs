// Stand-in update server's entry point: `dotnet run -- [port]` (default 5280) serves http://127.0.0.1:<port>/
// until stopped.
using System;
using System.IO;
using System.Threading;

namespace Studio.Stubs.Updates
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5280;
            using var server = new UpdateServer(port, Path.Combine(AppContext.BaseDirectory, "UpdatesData"));
            server.Start();
            Console.WriteLine($"Stand-in update server on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
