/*
 * Creates Collada export jobs that write into a mesh directory, using camera information and an
 * export configuration. CreateForRender also takes a KOGRendererConfig. Both report progress
 * through IProgress.
 */
using System;
using Studio.DataModel.Info;

namespace Script.UI_Script.Exporter
{
    /// <summary>
    /// Makes Collada export jobs, plain or for a render.
    /// </summary>
    public interface IColladaExportJobFactory
    {
        IColladaExportJob Create(string colladaMeshDirectory, CameraInformation cameraInformation,
            ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate);

        IColladaExportJob CreateForRender(string colladaMeshDirectory, CameraInformation cameraInformation,
            KOGRendererConfig rendererConfiguration, ColladaExportJobConfiguration colladaExportConfiguration,
            IProgress<BasicProgressData> progressUpdate);
    }
}
