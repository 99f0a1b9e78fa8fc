using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// One row of the part revision history: a file's transform change from a parts-database version on.
    /// </summary>
    public class RevisionInfo
    {
        public string Filename { get; set; }

        public Matrix4x4 Transform { get; set; }

        public int PartDBVersion { get; set; }
    }
}
