// The start's entry point: `dotnet run` from host/ keeps the program's folders under host/run/.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Studio.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            StudioHost.Prepare(args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "run"));
            SceneManager.LoadScene(0);
            PlayerLoopStandIn.Run(idleFrames: 60);
            return 0;
        }
    }
}
