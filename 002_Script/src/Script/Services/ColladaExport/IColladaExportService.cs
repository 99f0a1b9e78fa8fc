/*
 * Asynchronously writes an LDrawFile, as seen from the given camera, to a Collada file at an
 * output path.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.Services.ColladaExport
{
    public interface IColladaExportService
    {
        string ColladaMeshDirectory { get; set; }
        
        /// <summary>
        /// By default, faces are clockwise, coordinates are right-handed and studs show the logo.
        /// </summary>
        UniTask ExportColladaAsync(string outputFilePath, LDrawFile lDrawFile, CameraInformation cameraInformation, bool isClockwise = true, bool isRightHanded = true, bool showLogoOnStud = true);
        
        /// <summary>
        /// The render variant takes a renderer configuration and reports progress unless told not
        /// to.
        /// </summary>
        UniTask ExportColladaForRenderAsync(string outputFilePath, LDrawFile lDrawFile,
            CameraInformation cameraInformation, KOGRendererConfig renderConfiguration, bool reportProgress = true);
    }
}
