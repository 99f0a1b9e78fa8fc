using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Studio.Stubs.Backend;
using Studio.Tests.IntegrationSDK;

namespace Studio.Tests.BFF
{
    /// <summary>
    /// The stand-in backend on a port of this test run: the shipped redirect file in the test output
    /// is pointed at it once (other test runs may hold 5180).
    /// </summary>
    public static class BackendStandIn
    {
        private static readonly Lazy<int> s_Port = new Lazy<int>(() =>
        {
            // The sign-in stand-in takes its ports first, so the probe cannot hand out one of them.
            _ = SignInStandIn.Server;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var map = Path.Combine(AppContext.BaseDirectory, "ExternalEndPointsMap.json");
            File.WriteAllText(map, Regex.Replace(File.ReadAllText(map), @"127\.0\.0\.1:\d+/", $"127.0.0.1:{port}/"));
            return port;
        });

        public static int Port => s_Port.Value;

        public static BackendServer Start(TimeSpan? tokenLifetime = null)
        {
            var server = new BackendServer(Port, Path.Combine(AppContext.BaseDirectory, "BackendData"), tokenLifetime,
                SignInStandIn.Server.HttpBase + "connect/userinfo");
            server.Start();
            return server;
        }
    }
}
