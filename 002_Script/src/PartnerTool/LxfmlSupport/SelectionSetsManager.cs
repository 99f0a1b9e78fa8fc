/*
 * Keeps named selection sets of parts in memory, grouped per LDrawFile, with operations to create
 * sets, add and remove bricks, remove sets and look them up. Zenject's Initialize subscribes to
 * the file-closed signal and Dispose unsubscribes. When a file closes, every set for the file with
 * a matching path is dropped.
 */
using System;
using System.Collections.Generic;
using Studio.Application.Signals.FileState;
using Zenject;

namespace PartnerTool.LxfmlSupport
{
    public class SelectionSetsManager : ISelectionSetsManager, IInitializable, IDisposable
    {
        private readonly SignalBus _signalBus;
        /// <summary>
        /// A file's entry is removed once RemoveSelectionSetGroup empties its list, or when the
        /// file is cleared or closed.
        /// </summary>
        private readonly Dictionary<LDrawFile, List<SelectionSet>> _selectionSets =
            new Dictionary<LDrawFile, List<SelectionSet>>();

        public SelectionSetsManager(SignalBus signalBus)
        {
            _signalBus = signalBus;
        }

        /// <summary>
        /// Set names are not checked, so repeated calls with the same name append separate sets.
        /// </summary>
        public SelectionSet CreateSelectionSetGroup(LDrawFile file, string selectionSetName)
        {
            if (!_selectionSets.ContainsKey(file))
            {
                _selectionSets[file] = new List<SelectionSet>();
            }

            var selectionSet = new SelectionSet
            {
                Name = selectionSetName,
            };
            
            _selectionSets[file].Add(selectionSet);
            return selectionSet;
        }

        /// <summary>
        /// Membership uses List.Contains, and adding a brick already present throws instead of
        /// duplicating it.
        /// </summary>
        public void AddBrickToSelectionSetGroup(SelectionSet selectionSet, LDrawPart brick)
        {
            if (selectionSet == null)
            {
                throw new ArgumentException("Selection set cannot be null");
            }
            
            if (selectionSet.Bricks.Contains(brick))
            {
                throw new Exception("Brick is already in this selection set");
            }
            
            selectionSet.Bricks.Add(brick);
        }

        public void RemoveBrickFromSelectionSetGroup(SelectionSet selectionSet, LDrawPart brick)
        {
            if (selectionSet == null)
            {
                throw new ArgumentException("Selection set cannot be null");
            }
            
            if (!selectionSet.Bricks.Contains(brick))
            {
                throw new Exception("Brick is not in this selection set");
            }
            
            selectionSet.Bricks.Remove(brick);
        }

        public void RemoveSelectionSetGroup(LDrawFile file, SelectionSet selectionSet)
        {
            // An unknown file returns before the null check, so a null set on such a file does not
            // throw.
            if (!_selectionSets.ContainsKey(file))
            {
                return;
            }
            
            if (selectionSet == null)
            {
                throw new ArgumentException("Selection set cannot be null");
            }
            
            var selectionSetList = _selectionSets[file];
            
            // Removing a set that is not in the list changes nothing, but the emptiness check
            // still runs.
            selectionSetList.Remove(selectionSet);

            if (selectionSetList.Count == 0)
            {
                _selectionSets.Remove(file);
            }
        }
        
        public void ClearSelectionSetsOnFile(LDrawFile file)
        {
            if (_selectionSets.ContainsKey(file))
            {
                _selectionSets.Remove(file);
            }
        }

        /// <summary>
        /// For a known file the stored list itself is returned, so changes by the caller alter the
        /// manager's state. For an unknown file a fresh empty list is returned and not stored.
        /// </summary>
        public List<SelectionSet> GetSelectionSets(LDrawFile file)
        {
            if (!_selectionSets.ContainsKey(file))
            {
                return new List<SelectionSet>();
            }

            return _selectionSets[file];
        }

        /// <summary>
        /// Closed files are only cleaned up after this has run.
        /// </summary>
        public void Initialize()
        {
            _signalBus.Subscribe<FileClosedSignal>(OnFileClosed);
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<FileClosedSignal>(OnFileClosed);
        }

        /// <summary>
        /// The entry is removed after the loop rather than inside it, because changing the
        /// dictionary while enumerating its keys would throw.
        /// </summary>
        private void OnFileClosed(FileClosedSignal signal)
        {
            LDrawFile targetFile = null;

            foreach (var file in _selectionSets.Keys)
            {
                if (file.FilePath == signal.FilePath)
                {
                    targetFile = file;
                    break;
                }
            }

            if (targetFile != null)
            {
                ClearSelectionSetsOnFile(targetFile);
            }
        }
    }

    public class SelectionSet
    {
        public string Name;
        
        /// <summary>
        /// Initialised here so add, remove and contains checks never meet a null list.
        /// </summary>
        public List<LDrawPart> Bricks = new();
    }
}
