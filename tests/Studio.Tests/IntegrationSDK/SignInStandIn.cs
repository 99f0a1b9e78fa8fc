using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LEGO.IntegrationSDK;
using Studio.Stubs.SignIn;
using UnityEngine;
using Zenject;

namespace Studio.Tests.IntegrationSDK
{
    /// <summary>
    /// The stand-in sign-in service (started once for these tests), and a
    /// fresh start of the program with the SDK in it.
    /// </summary>
    public static class SignInStandIn
    {
        static readonly Lazy<SignInServer> s_Server = new Lazy<SignInServer>(() =>
        {
            int httpsPort = FreePort(), httpPort = FreePort();
            var server = new SignInServer(httpsPort, httpPort, Path.Combine(AppContext.BaseDirectory, "SignInData"));
            server.Start();
            // The SDK's settings as shipped, but naming the ports this server took (other test runs may hold 5443/5480).
            foreach (var name in new[] { "SetupData", "ApplicationConfigurationDefault", "LEGOSDK/Prod/ApplicationConfiguration", "LEGOSDK/Prod/OpenIDConfiguration", "LEGOSDK/URLConfiguration" })
            {
                var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", name + ".json"));
                Resources.RegisterAsset(name, new TextAsset(text.Replace(":5443/", $":{httpsPort}/").Replace(":5480/", $":{httpPort}/")));
            }
            return server;
        });

        static readonly System.Collections.Generic.HashSet<int> s_GivenPorts = new System.Collections.Generic.HashSet<int>();

        /// <summary>A free port that no stand-in of this run has had before.</summary>
        internal static int FreePort()
        {
            int port;
            do
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            } while (!s_GivenPorts.Add(port));
            return port;
        }

        public static SignInServer Server => s_Server.Value;

        /// <summary>Ends the SDK of an earlier start and starts the program; waits until the SDK has its configuration.</summary>
        public static DiContainer StartProgram()
        {
            _ = Server;
            Run(LEGORoot.Cleanup());
            global::Stubs.Browser.SystemBrowser.ClearCookies();
            var container = HostScene.LoadFirstScene(out _);
            WaitFor(() => LEGORoot.legoIdService.isInitialized && LEGORoot.configurationManager.jWKSConfiguration?.keys?.Length > 0);
            return container;
        }

        /// <summary>Runs player-loop frames until the task ends (the SDK's continuations run on the loop).</summary>
        public static T Run<T>(Task<T> task)
        {
            Run((Task)task);
            return task.Result;
        }

        public static void Run(Task task)
        {
            WaitFor(() => task.IsCompleted);
            task.GetAwaiter().GetResult();
        }

        public static void WaitFor(Func<bool> condition, int timeoutSeconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("condition not met in time");
                UnityEngine.PlayerLoopStandIn.RunFrame();
                Thread.Sleep(5);
            }
        }
    }
}
