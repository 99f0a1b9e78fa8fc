/*
 * Keeps the numeric subfolders of the new-parts updates directory in ascending numeric order,
 * caching the list until a NewPartsDownloadedSignal clears it. The constructor publishes the
 * instance through the static Instance and subscribes when a SignalBus is injected; Dispose clears
 * Instance and unsubscribes.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Studio.Application.Signals;
using System.IO;
using Zenject;

namespace Script.Supports
{
	public class NewPartsUpdatePathList : INewPartsUpdatePathList, IDisposable
	{
		private List<string> _cachedSortedNewPartsSubFolders;
		[CanBeNull]
		private readonly SignalBus _signalBus;
		private readonly string _newPartsUpdatesDirectory;

		public static NewPartsUpdatePathList Instance { get; private set; }

		public bool HasUpdatesDirectory => Directory.Exists(_newPartsUpdatesDirectory);

		public NewPartsUpdatePathList(StudioPath.NewPartsUpdatesDirectory newPartsUpdatesDirectory, [Inject(Optional = true)] SignalBus signalBus = null)
		{
			_newPartsUpdatesDirectory = newPartsUpdatesDirectory.Path;
			_signalBus = signalBus;
			// Without a SignalBus nothing clears the cache, so the first list is kept for the life
			// of the object.
			_signalBus?.Subscribe<NewPartsDownloadedSignal>(OnNewPartsDownloadedSignal);
			Instance = this;
		}

		private void OnNewPartsDownloadedSignal()
		{
			_cachedSortedNewPartsSubFolders = null; // Clear the cached list so it is regenerated the next time an installed part is needed.
		}

		public List<string> GetSortedNewPartsSubFolders()
		{
			if (_cachedSortedNewPartsSubFolders != null)
			{
				// Callers share this same list instance, so changes made by one caller are seen by
				// all.
				return _cachedSortedNewPartsSubFolders;
			}

			// Creating the directory first lets GetDirectories succeed on a fresh install; it does
			// nothing when the directory already exists.
			Directory.CreateDirectory(_newPartsUpdatesDirectory);
			var subFolders
				= new List<string>(Directory.GetDirectories(_newPartsUpdatesDirectory));
			// Only folders named by an integer are kept, sorted by value: "10", "2" and "x" become
			// 2 then 10.
			subFolders.RemoveAll(s => !int.TryParse(Path.GetFileName(s), out _));
			subFolders.Sort((a, b) =>
			{
				return int.Parse(Path.GetFileName(a)) - int.Parse(Path.GetFileName(b));
			});
			_cachedSortedNewPartsSubFolders = subFolders;
			return _cachedSortedNewPartsSubFolders;
		}

		public void Dispose()
		{
			Instance = null;
			_signalBus?.Unsubscribe<NewPartsDownloadedSignal>(OnNewPartsDownloadedSignal);
		}
	}
}
