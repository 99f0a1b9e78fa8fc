// The start's entry point: `dotnet run [-- [--root DIR] [--quit-after SECONDS] [--click NAME,...] [--click-in-order NAME,...]
// [--type NAME=TEXT,...] [--pick PATH,...] [--automated-test] [--keys KEY,...] [--files FILE...]]` from host/ keeps the
// program's folders under host/run/ (or DIR); the program itself opens the files named.
// It runs until the program quits or nothing is left to do; --quit-after stands in for the user closing the window
// after that many seconds of frames, --click for the user answering the dialogs with the buttons of those names,
// --click-in-order for the user clicking those names once each in that order, --type for the user typing those texts
// into the fields of those names in that order, --pick for the user choosing those paths in the file dialogs (one a
// dialog, in order), --automated-test switches on the program's own automated tests, --keys for the user pressing
// those keys (e.g. ctrl+c) about once a second once a model is open.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Studio.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var rest = new List<string>(args);
            var maxFrames = int.MaxValue;
            var quitAfter = rest.IndexOf("--quit-after");
            if (quitAfter >= 0)
            {
                maxFrames = int.Parse(rest[quitAfter + 1]) * 60;
                rest.RemoveRange(quitAfter, 2);
            }

            var clicks = Values("--click");
            var inOrder = Values("--click-in-order");
            var typing = Values("--type");
            foreach (var path in Values("--pick"))
            {
                SFB.StandaloneFileBrowser.Enqueue(path);
            }

            StudioHost.AutomatedTestOn = rest.Remove("--automated-test");
            var keys = Values("--keys");

            var root = rest.IndexOf("--root");
            StudioHost.Prepare(root >= 0 ? rest[root + 1] : Path.Combine(Directory.GetCurrentDirectory(), "run"));
            SceneManager.LoadScene(0);
            if (clicks.Count > 0 || inOrder.Count > 0 || typing.Count > 0)
            {
                var user = new GameObject("HostUser").AddComponent<HostUser>();
                user.ButtonNames = clicks;
                user.ButtonsInOrder = inOrder;
                user.Typing = typing;
                Object.DontDestroyOnLoad(user.gameObject);
            }
            if (keys.Count > 0)
            {
                var keyboard = new GameObject("HostKeys").AddComponent<HostKeys>();
                keyboard.Keys = keys;
                Object.DontDestroyOnLoad(keyboard.gameObject);
            }
            PlayerLoopStandIn.Run(maxFrames, idleFrames: 60);
            return 0;

            // The comma-separated values of an option (none when it is not given), taken out of the arguments.
            List<string> Values(string option)
            {
                var at = rest.IndexOf(option);
                if (at < 0)
                {
                    return new List<string>();
                }

                var values = new List<string>(rest[at + 1].Split(','));
                rest.RemoveRange(at, 2);
                return values;
            }
        }
    }
}
