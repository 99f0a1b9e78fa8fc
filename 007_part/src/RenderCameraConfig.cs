using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// A camera preset of the render window. The settings it holds are set by the render window, which this tree
/// does not hold; the presets file keeps them by name.
/// </summary>
public class RenderCameraConfig
{
    /// <summary>
    /// The presets in the file, by name; a missing file gives the default preset alone.
    /// </summary>
    public static Dictionary<string, RenderCameraConfig> LoadPresets(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return new Dictionary<string, RenderCameraConfig> { { RenderPref.Eyesight_DefaultPresetName, new RenderCameraConfig() } };
        }

        return JsonConvert.DeserializeObject<Dictionary<string, RenderCameraConfig>>(File.ReadAllText(filePath));
    }

    public static void SavePresets(string filePath, Dictionary<string, RenderCameraConfig> presets)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        File.WriteAllText(filePath, JsonConvert.SerializeObject(presets, Formatting.Indented));
    }
}
