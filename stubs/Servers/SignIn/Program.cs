// Stand-in sign-in service's entry point: `dotnet run -- [httpsPort] [httpPort] [stateFolder]` (defaults 5443 and 5480, the
// addresses the SDK's settings name) serves https://127.0.0.1:<httpsPort>/ and http://127.0.0.1:<httpPort>/ until stopped;
// with a folder, it keeps its signing key and refresh tokens in SignInStandIn.json there.
using System;
using System.IO;

namespace Studio.Stubs.SignIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var httpsPort = args.Length > 0 ? int.Parse(args[0]) : 5443;
            var httpPort = args.Length > 1 ? int.Parse(args[1]) : 5480;
            var stateFile = args.Length > 2 ? Path.Combine(Directory.CreateDirectory(args[2]).FullName, "SignInStandIn.json") : null;
            using var server = new SignInServer(httpsPort, httpPort, Path.Combine(AppContext.BaseDirectory, "SignInData"), stateFile);
            server.Start();
            Console.WriteLine($"Stand-in sign-in service on {server.HttpsBase} and {server.HttpBase}");
            server.WaitForShutdown();
        }
    }
}
