// The start's path assets: in the engine these are path assets set in the editor; here each names a
// folder under the host's own root folder (see StudioPaths.json).
using Studio.Common.Path;
using UnityEngine;

namespace Studio.Host
{
    public class HostFolderPath : DynamicPathBase
    {
        public static string Root;

        [SerializeField]
        private string _relativePath;

        public static HostFolderPath Create(string relativePath)
        {
            var asset = CreateInstance<HostFolderPath>();
            asset._relativePath = relativePath;
            return asset;
        }

        public override string Path => System.IO.Path.Combine(Root, _relativePath);
    }
}
