using System;
using System.IO;
using System.Text.RegularExpressions;
using Studio.Stubs.Backend;
using Studio.Tests.IntegrationSDK;

namespace Studio.Tests.BFF
{
    /// <summary>
    /// The stand-in backend. Each start takes a port of its own and points the shipped redirect file in the
    /// test output at it (other test runs may hold 5180), so the programs of earlier tests, which still call
    /// their own ports, never reach a starting server.
    /// </summary>
    public static class BackendStandIn
    {
        private static int s_Port;

        /// <summary>The port of the last start; before the first, a free port that the redirect file names.</summary>
        public static int Port => s_Port != 0 ? s_Port : PointRedirectFileAtNewPort();

        /// <param name="port">A port that a running program already calls, to restart its backend; by default a new one.</param>
        public static BackendServer Start(TimeSpan? tokenLifetime = null, int? port = null)
        {
            var server = new BackendServer(port ?? PointRedirectFileAtNewPort(), Path.Combine(AppContext.BaseDirectory, "BackendData"), tokenLifetime,
                SignInStandIn.Server.HttpBase + "connect/userinfo");
            server.Start();
            return server;
        }

        private static int PointRedirectFileAtNewPort()
        {
            s_Port = SignInStandIn.FreePort();
            var map = Path.Combine(AppContext.BaseDirectory, "ExternalEndPointsMap.json");
            File.WriteAllText(map, Regex.Replace(File.ReadAllText(map), @"127\.0\.0\.1:\d+/", $"127.0.0.1:{s_Port}/"));
            return s_Port;
        }
    }
}
