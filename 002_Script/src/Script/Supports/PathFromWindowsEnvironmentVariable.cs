/*
 * Path asset whose path comes from an environment variable, ALLUSERSPROFILE by default. The value
 * is read on the first Path request and cached, and ReInitialize clears the cache so the next
 * request reads it again.
 */
using System;
using System.IO;
using Studio.Common.Path;
using UnityEngine;

namespace Script.Supports
{
    [CreateAssetMenu(menuName = "Studio/Custom/PathFromWindowsEnvironmentVariable")]
    public class PathFromWindowsEnvironmentVariable : DynamicPathBase
    {
        [SerializeField]
        private string environmentVariableName = "ALLUSERSPROFILE";
        private string _completePath = null;

        public override string Path
        {
            get
            {
                // On Mac the variable is never read, so the getter returns whatever is cached,
                // which this class only fills on other platforms.
                if (_completePath != null || IsMac)
                {
                    return _completePath;
                }

                _completePath = PathFromEnvironmentVariable(environmentVariableName);
                return _completePath;
            }
        }

        public override void ReInitialize()
        {
            _completePath = null;
        }

        /// <summary>
        /// Accepts only a non-null rooted value; otherwise, or on any exception, it logs and
        /// returns an empty string, which the getter caches until ReInitialize.
        /// </summary>
        private static string PathFromEnvironmentVariable(string environmentVariable)
        {
            try
            {
                var pathVariable = System.Environment.GetEnvironmentVariable(environmentVariable);
                if (pathVariable != null && System.IO.Path.IsPathRooted(pathVariable))
                {
                    return pathVariable;
                }

                Debug.LogError($"Rooted path could not be found from User Environment Variable: {environmentVariable}, Path: {pathVariable}");
                return "";
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return "";
            }
        }
    }
}
