using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// Physics lists by lower-case model id, filled from files read on the reader queue or from files
    /// that came with an opened model. A file that cannot be read gives an empty list, so it is not
    /// asked for again.
    /// </summary>
    public abstract class PhysicsBaseDatabase<TPhysics, TFile>
        where TPhysics : IPhysics
        where TFile : PhysicsFile
    {
        private readonly PhysicsFileReaderQueue _fileReaderQueue;
        private readonly Dictionary<string, List<TPhysics>> _physicsByModelId = new Dictionary<string, List<TPhysics>>();

        protected PhysicsBaseDatabase(PhysicsFileReaderQueue fileReaderQueue)
        {
            _fileReaderQueue = fileReaderQueue;
        }

        /// <summary>
        /// Null while the model's physics are not loaded.
        /// </summary>
        public List<TPhysics> GetPhysicsListForModel(string modelId)
        {
            lock (_physicsByModelId)
            {
                return _physicsByModelId.TryGetValue(modelId, out List<TPhysics> list) ? list : null;
            }
        }

        /// <summary>
        /// Reads the file on the reader queue, stores its list under modelId, then calls loaded with it.
        /// </summary>
        public void LoadPhysicsForModel(string path, string modelId, Action<List<TPhysics>> loaded)
        {
            _fileReaderQueue.Enqueue(() =>
            {
                List<TPhysics> list = new List<TPhysics>();
                try
                {
                    TFile file = ReadFile(path);
                    if (file != null)
                    {
                        list = GetPhysicsList(file);
                    }
                    else
                    {
                        Debug.LogError("Invalid physics file: " + path);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                lock (_physicsByModelId)
                {
                    _physicsByModelId[modelId] = list;
                }
                loaded?.Invoke(list);
            });
        }

        /// <summary>
        /// Stores the physics of files that came with an opened model, keyed by their part names.
        /// </summary>
        public void LoadPhysicsForModel(Dictionary<string, TFile> physicsFiles)
        {
            lock (_physicsByModelId)
            {
                foreach (KeyValuePair<string, TFile> pair in physicsFiles)
                {
                    _physicsByModelId[pair.Key.ToLower()] = pair.Value == null ? new List<TPhysics>() : GetPhysicsList(pair.Value);
                }
            }
        }

        public void Clear()
        {
            lock (_physicsByModelId)
            {
                _physicsByModelId.Clear();
            }
        }

        /// <summary>
        /// Null when the file is not a valid file of this kind.
        /// </summary>
        protected abstract TFile ReadFile(string path);

        protected abstract List<TPhysics> GetPhysicsList(TFile file);
    }
}
