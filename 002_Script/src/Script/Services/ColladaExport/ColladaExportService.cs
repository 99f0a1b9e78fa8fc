/*
 * Builds Collada export jobs through the injected factory and runs them, returning the job's task
 * to the caller. Both paths write meshes under ColladaMeshDirectory and put an empty JSON object
 * in the job configuration. ColladaMeshDirectory is a "ColladaMesh" folder in the cached
 * application data directory unless it is reassigned. The render path also passes the renderer's
 * settings to the factory and can leave out progress reporting. Otherwise progress goes to the
 * Unity log through LogProgress.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Script.Supports.StudioPath;
using Script.UI_Script.Exporter;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.Services.ColladaExport
{
    /// <summary>
    /// Runs Collada export jobs: a plain export, or one for a render with the renderer's settings.
    /// </summary>
    public class ColladaExportService : IColladaExportService
    {
        private readonly IColladaExportJobFactory _jobFactory;

        public ColladaExportService(IColladaExportJobFactory jobFactory, CachedApplicationDataDirectory cachedApplicationDataDirectory)
        {
            _jobFactory = jobFactory;
            ColladaMeshDirectory = Path.Combine(cachedApplicationDataDirectory.Path, "ColladaMesh");
        }

        /// <summary>
        /// Because this is settable, assigning it redirects the meshes of every job created after
        /// the assignment.
        /// </summary>
        public string ColladaMeshDirectory { get; set; }

        public UniTask ExportColladaAsync(string outputFilePath, LDrawFile lDrawFile, CameraInformation cameraInformation,
            bool isClockwise = true, bool isRightHanded = true, bool showLogoOnStud = true)
        {
            var configuration = new ColladaExportJobConfiguration(outputFilePath, lDrawFile, new JObject(), isClockwise,
                isRightHanded, showLogoOnStud);
            return _jobFactory.Create(ColladaMeshDirectory, cameraInformation, configuration, new LogProgress()).RunAsync();
        }

        public UniTask ExportColladaForRenderAsync(string outputFilePath, LDrawFile lDrawFile,
            CameraInformation cameraInformation, KOGRendererConfig renderConfiguration, bool reportProgress = true)
        {
            // Only the path, the file and the empty object are passed here; the winding,
            // handedness and logo flags of the plain export are not given.
            var configuration = new ColladaExportJobConfiguration(outputFilePath, lDrawFile, new JObject());
            return _jobFactory.CreateForRender(ColladaMeshDirectory, cameraInformation, renderConfiguration, configuration,
                reportProgress ? new LogProgress() : null).RunAsync();
        }

        /// <summary>
        /// Progress written to the log.
        /// </summary>
        private class LogProgress : IProgress<BasicProgressData>
        {
            public void Report(BasicProgressData value)
            {
                // Each report becomes one log line, such as "Exporting 3/10".
                Debug.Log($"{value.Text} {value.ProgressValue}/{value.Total}");
            }
        }
    }
}
