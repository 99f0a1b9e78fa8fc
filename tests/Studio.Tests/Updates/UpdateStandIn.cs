using System;
using System.IO;
using Studio.Stubs.Updates;
using Zenject;

namespace Studio.Tests.Updates
{
    /// <summary>
    /// The stand-in update server. Each start takes a port of its own and points the shipped TestServer2.txt in the
    /// test output, which the start copies into the install folder, at it, so earlier tests' programs never reach it.
    /// </summary>
    public static class UpdateStandIn
    {
        private static int s_Port;

        private static int PointServerFileAtNewPort()
        {
            s_Port = IntegrationSDK.SignInStandIn.FreePort();
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "TestServer2.txt"), $"http://127.0.0.1:{s_Port}/Studio2.0");
            return s_Port;
        }

        public static UpdateServer Start(string dataDirectory = null)
        {
            var server = new UpdateServer(PointServerFileAtNewPort(), dataDirectory ?? Path.Combine(AppContext.BaseDirectory, "UpdatesData"));
            server.Start();
            return server;
        }

        /// <summary>
        /// The first scene, its install folder pointed at this run's update server, with local parts database version 2000.
        /// </summary>
        public static DiContainer LoadFirstScene(out string root)
        {
            if (s_Port == 0)
                PointServerFileAtNewPort();
            return HostScene.LoadFirstScene(out root, folder =>
                File.WriteAllText(Path.Combine(folder, "app", "ldraw", "version.txt"), "2000"));
        }
    }
}
