using Script.Preference;
using Studio.PreferencesFramework;

namespace Script.Render
{
    /// <summary>
    /// File-system locations used when rendering through POV-Ray.
    /// </summary>
    public interface IPovRayApplicationPaths
    {
        /// <summary>
        /// Gets the root directory of the renderer.
        /// </summary>
        /// <value>
        /// The root directory.
        /// </value>
        string RootDirectory { get; }
        
        /// <summary>
        /// Gets the renderer binary path.
        /// </summary>
        /// <value>
        /// The binary path.
        /// </value>
        string BinaryPath { get; }

        /// <summary>
        /// Gets the ini file path.
        /// </summary>
        /// <value>
        /// The ini file path.
        /// </value>
        string IniFilePath { get; }

        /// <summary>
        /// Gets the temporary render data path.
        /// </summary>
        /// <value>
        /// The temporary render data path.
        /// </value>
        string TempRenderDataPath { get; }
    }
}
