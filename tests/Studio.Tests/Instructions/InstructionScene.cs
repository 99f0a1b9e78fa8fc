using System.IO;
using System.Runtime.CompilerServices;
using Studio.Application.Signals.FileState;
using Studio.Tests.Editor;
using Zenject;

namespace Studio.Tests.Instructions
{
    /// <summary>
    /// The build-mode scene with the test model (Data/wagon.mpd: a wagon whose second step places
    /// two copies of a two-step wheel) open in the editor.
    /// </summary>
    public static class InstructionScene
    {
        public static DiContainer Load(out LDrawFile file, bool showHomeScreen = true)
        {
            var container = EditorScene.Load(out var root, showHomeScreen);
            var path = Path.Combine(root, "models", "wagon.mpd");
            File.Copy(ModelPath(), path);
            var loaded = 0;
            container.Resolve<SignalBus>().Subscribe<FileFullyLoadedSignal>(() => loaded++);
            var studio = container.Resolve<BLStudio>();
            studio.openModelByPath(path);
            EditorScene.RunFramesUntil(() => loaded > 0 && studio.LoadedFile?.FilePath == path);
            file = studio.LoadedFile;
            return container;
        }

        private static string ModelPath([CallerFilePath] string thisFile = null)
        {
            return Path.Combine(Path.GetDirectoryName(thisFile), "Data", "wagon.mpd");
        }
    }
}
