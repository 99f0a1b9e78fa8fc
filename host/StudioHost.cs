// The start: does the engine's part and no more. It sets the application's folders, composes each
// scene the code loads (objects, serialized fields as the editor sets them, the Zenject context and
// its installers) and runs the player loop. All logic it starts is the program's own.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Studio.Common.Path;
using Studio.Startup.MonoInstallers;
using Studio.Startup.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Host
{
    public static class StudioHost
    {
        public const string FirstSceneName = "Startup";

        /// <summary>
        /// Points the engine's folders at root and registers the scenes.
        /// </summary>
        public static void Prepare(string root)
        {
            root = Path.GetFullPath(root);
            HostFolderPath.Root = root;
            UnityEngine.Application.SetFolders(Path.Combine(root, "app", "Studio_Data"), Path.Combine(root, "persistent"),
                Path.Combine(root, "temp"), Path.Combine(root, "app", "Studio_Data", "StreamingAssets"));
            SceneManager.RegisterScene(0, FirstSceneName, () => ComposeFirstScene());
            // The install folder's TestServer2.txt points the update services at the stand-in update server.
            Directory.CreateDirectory(Path.Combine(root, "app"));
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "TestServer2.txt"), Path.Combine(root, "app", "TestServer2.txt"), true);
            // A fresh install folder gets the host's small LDraw library (parts, primitives, index files).
            var ldraw = Path.Combine(root, "app", "ldraw");
            if (!Directory.Exists(ldraw))
            {
                var source = Path.Combine(System.AppContext.BaseDirectory, "ldraw");
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(ldraw, Path.GetRelativePath(source, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }
            // The machine around the engine: the user's browser, and trust in the stand-in servers on 127.0.0.1.
            UnityEngine.Application.OpenURLHandler = global::Stubs.Browser.SystemBrowser.Open;
            global::Stubs.Browser.SystemBrowser.TrustLoopbackCertificates();
            // Asset types the code loads through Resources.
            ScriptableObjectAssets.Register(typeof(LanguageItem));
        }

        /// <summary>
        /// The first scene: a SceneContext with the path installer and the program's installer.
        /// </summary>
        public static SceneContext ComposeFirstScene()
        {
            var contextObject = new GameObject("SceneContext");
            var pathInstaller = contextObject.AddComponent<StudioPathMonoInstaller>();
            SetPathFields(pathInstaller);
            var studioInstaller = contextObject.AddComponent<StudioMonoInstaller>();
            SetField(studioInstaller, "_externalEndPointsMapFilePath",
                HostFolderPath.Create(Path.Combine(System.AppContext.BaseDirectory, "ExternalEndPointsMap.json")));
            var context = contextObject.AddComponent<SceneContext>();
            context.Installers = new List<MonoInstaller> { pathInstaller, studioInstaller };
            return context;
        }

        private static void SetPathFields(StudioPathMonoInstaller installer)
        {
            var paths = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "StudioPaths.json")));
            foreach (var pair in paths)
            {
                DynamicPathBase asset = HostFolderPath.Create(pair.Value);
                var field = typeof(StudioPathMonoInstaller).GetField(pair.Key, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field.FieldType == typeof(PartnerToolCompilerFlagPathSelector))
                {
                    var selector = ScriptableObject.CreateInstance<PartnerToolCompilerFlagPathSelector>();
                    SetField(selector, "_defaultPath", asset);
                    asset = selector;
                }

                field.SetValue(installer, asset);
            }

            SetField(installer, "_temporaryCachePath", ScriptableObject.CreateInstance<UnityTemporaryCachePath>());
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
