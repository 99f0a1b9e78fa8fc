/*
 * Loads a tab-separated history of per-part transform revisions. For a part DB version, it
 * composes every later revision's transform per filename and caches the result per version.
 * Initialize must run before GetTransformDictionary can return anything beyond an empty
 * dictionary. The same file also holds ScriptableSingleton<T>, which resolves one shared
 * ScriptableObject, and APICallSurgeGuard, which lets a keyed call through at most once per retry
 * interval.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Script.Supports;
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using StudioPath = Script.Supports.StudioPath;

namespace Script.Services
{
    public class StudioPartRevisionInfoService : IStudioPartRevisionInfoService
    {
        public const string RevisionHistoryFileName = "StudioPartRevisionHistory_v2.txt";

        private List<RevisionInfo> _revisionInfoList = new List<RevisionInfo>();
        /// <summary>
        /// Maps a part DB version to its composed filename-to-matrix dictionary. It is cleared
        /// whenever the history is reloaded.
        /// </summary>
        private Dictionary<int, Dictionary<string, Matrix4x4>> _cachedVersionToTransformDic =
            new Dictionary<int, Dictionary<string, Matrix4x4>>();

        private INewPartsUpdatePathList _newPartsUpdatePathList;
        private Studio.Application.Services.IFileSystemService _fileSystemService;
        private string _appDataDirectoryPath;


        public StudioPartRevisionInfoService(INewPartsUpdatePathList newPartsUpdatePathList,
            Studio.Application.Services.IFileSystemService fileSystemService,
            StudioPath.AppDirectory appDataDirectory)
        {
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _fileSystemService = fileSystemService;
            _appDataDirectoryPath = appDataDirectory.Path;
        }

        public void Initialize()
        {
            string revisionFilePath = System.IO.Path.Combine(_appDataDirectoryPath, RevisionHistoryFileName);
            // An update subfolder's copy replaces the default file. When several update folders
            // have one, the last in the sorted order wins.
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                foreach (var path in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
                {
                    string candidateFilePath = System.IO.Path.Combine(path, RevisionHistoryFileName);
                    if (_fileSystemService.FileExists(candidateFilePath))
                        revisionFilePath = candidateFilePath;
                }
            }

            // When no file exists, the earlier list and cache are left untouched.
            if (!_fileSystemService.FileExists(revisionFilePath))
                return;

            _revisionInfoList.Clear();
            // Cached dictionaries were built from the old list, so they must be dropped along with
            // it.
            _cachedVersionToTransformDic.Clear();

            string[] lines = _fileSystemService.ReadAllLines(revisionFilePath);
            foreach (var line in lines)
            {
                try
                {
                    _revisionInfoList.Add(ParseRevisionInfo(line));
                }
                catch (Exception e)
                {
                    // A line that fails to parse is logged and skipped, and the rest still load.
                    Debug.LogException(e);
                }
            }
        }

        private RevisionInfo ParseRevisionInfo(string line)
        {
            // Fields are filename, position x y z, Euler angles x y z in degrees, then version.
            // Numbers use invariant culture, so "." is the decimal mark. Scale is always one.
            var parts = line.Split("\t", StringSplitOptions.None);

            return new RevisionInfo()
            {
                Filename = parts[0],
                Transform = Matrix4x4.TRS(new Vector3(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture)),
                    Quaternion.Euler(float.Parse(parts[4], CultureInfo.InvariantCulture), float.Parse(parts[5], CultureInfo.InvariantCulture), float.Parse(parts[6], CultureInfo.InvariantCulture)), Vector3.one),
                PartDBVersion = int.Parse(parts[7], CultureInfo.InvariantCulture),
            };
        }

        public Dictionary<string, Matrix4x4> GetTransformDictionary(int partDBVersion)
        {
            Dictionary<string, Matrix4x4> currentTransformDictionary = null;

            // Return if it is cached
            if (_cachedVersionToTransformDic.TryGetValue(partDBVersion, out currentTransformDictionary))
                return currentTransformDictionary;

            // This same instance goes into the cache before it is filled. Every caller for this
            // version gets the shared dictionary.
            currentTransformDictionary = new Dictionary<string, Matrix4x4>();

            // Cache and return if version 0 (no change)
            _cachedVersionToTransformDic[partDBVersion] = currentTransformDictionary;

            if (partDBVersion == 0)
                return currentTransformDictionary;

            // Calculate matrix based on partDBVersion
            foreach (var revision in _revisionInfoList)
            {
                // Only revisions strictly newer than the requested version apply.
                if (revision.PartDBVersion > partDBVersion)
                {
                    Matrix4x4 toBeCombinedMatrix;
                    if (currentTransformDictionary.TryGetValue(revision.Filename, out toBeCombinedMatrix))
                    {
                        // A later list entry multiplies on the left, so it applies after earlier
                        // ones. For version 3, revisions T4 then T5 on one file give T5 * T4.
                        toBeCombinedMatrix = revision.Transform * toBeCombinedMatrix;
                    }
                    else
                    {
                        toBeCombinedMatrix = revision.Transform;
                    }

                    currentTransformDictionary[revision.Filename] = toBeCombinedMatrix;
                }
            }

            return currentTransformDictionary;
        }
    }

    /// <summary>
    /// Instance first looks for an already loaded object of type T. Failing that, it creates a
    /// runtime-only one marked DontSave. Unity's null check also treats a destroyed instance as
    /// missing.
    /// </summary>
    public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        private static T _instance;
        public static T Instance
        {
            get
            {
                if (!_instance)
                {
                    // Load if there is an instance but it's not loaded or assigned correctly.
                    T[] allInstances = Resources.FindObjectsOfTypeAll<T>();
                    if (allInstances.Length > 0)
                    {
                        // It's possible for there to be more than one instance if the asset was moved.
                        _instance = allInstances[0];
                    }
                }
                // Create an instance if one wasn't found at all.
                if (!_instance)
                {
                    _instance = ScriptableObject.CreateInstance<T>(); 
                    _instance.hideFlags = HideFlags.DontSave;
                }
                
                return _instance;
            }
        }
    }

    /// <summary>
    /// Throttles calls per key. A key is let through on first use, and again only after the minimum
    /// interval has passed since it was last let through.
    /// </summary>
    public class APICallSurgeGuard
    {
        Dictionary<string, long> _requestedCallToTimeDic;
        /// <summary>
        /// This is the default interval in seconds. The second constructor replaces it.
        /// </summary>
        int _minRetryInSeconds = 10;
        public APICallSurgeGuard()
        {
            _requestedCallToTimeDic = new Dictionary<string, long>();
        }
        public APICallSurgeGuard(int minRetryTimeInSeconds) : this()
        {
            _minRetryInSeconds = minRetryTimeInSeconds;
        }
        
        public bool IsReadyToCall(string key)
        {
            long timeDiff = 0;
            bool isReadyToCall = false;
            // The current local time is expressed in whole seconds, truncated.
            long currentTime = (long)(new TimeSpan(DateTime.Now.Ticks)).TotalSeconds;
            if (!_requestedCallToTimeDic.TryGetValue(key, out timeDiff))
            {
                isReadyToCall = true;
                _requestedCallToTimeDic[key] = currentTime;
            }
            else if (currentTime > timeDiff + _minRetryInSeconds)
            {
                // The check is strictly greater. With the last call at 100 and an interval of 10,
                // a call at 110 is refused and one at 111 is allowed. A refused call does not move
                // the timestamp.
                isReadyToCall = true;
                _requestedCallToTimeDic[key] = currentTime;
            }
            return isReadyToCall;
        }

        public void Clear()
        {
            // Clearing the timestamps makes every key ready again.
            _requestedCallToTimeDic.Clear();
        }
    }
}
