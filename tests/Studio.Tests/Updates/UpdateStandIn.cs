using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Studio.Stubs.Updates;
using Zenject;

namespace Studio.Tests.Updates
{
    /// <summary>
    /// The stand-in update server on a port of this test run: the shipped TestServer2.txt in the test output,
    /// which the start copies into the install folder, is pointed at it once.
    /// </summary>
    public static class UpdateStandIn
    {
        private static readonly Lazy<int> s_Port = new Lazy<int>(() =>
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "TestServer2.txt"), $"http://127.0.0.1:{port}/Studio2.0");
            return port;
        });

        public static UpdateServer Start(string dataDirectory = null)
        {
            var server = new UpdateServer(s_Port.Value, dataDirectory ?? Path.Combine(AppContext.BaseDirectory, "UpdatesData"));
            server.Start();
            return server;
        }

        /// <summary>
        /// The first scene, its install folder pointed at this run's update server, with local parts database version 2000.
        /// </summary>
        public static DiContainer LoadFirstScene(out string root)
        {
            _ = s_Port.Value;
            return HostScene.LoadFirstScene(out root, folder =>
                File.WriteAllText(Path.Combine(folder, "app", "ldraw", "version.txt"), "2000"));
        }
    }
}
