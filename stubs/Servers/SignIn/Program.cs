// Stand-in sign-in service's entry point: `dotnet run -- [httpsPort] [httpPort]` (defaults 5443 and 5480, the
// addresses the SDK's settings name) serves https://127.0.0.1:<httpsPort>/ and http://127.0.0.1:<httpPort>/ until stopped.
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
            using var server = new SignInServer(httpsPort, httpPort, Path.Combine(AppContext.BaseDirectory, "SignInData"));
            server.Start();
            Console.WriteLine($"Stand-in sign-in service on {server.HttpsBase} and {server.HttpBase}");
            server.WaitForShutdown();
        }
    }
}
