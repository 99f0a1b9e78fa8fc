/*
 * Launches an external PartDesigner application from an install directory recorded in a text file,
 * and opens a download page link when no launch is attempted. OpenPartDesigner reads that file,
 * and LauchPartDesigner picks a platform-specific executable and starts it. Initialize only
 * ensures the cache directory exists.
 */
using System;
using System.Threading;
using Studio.Application.Services;
using Zenject;
using UnityEngine;

namespace Script.Services
{
	public class PartDesignerService : IPartDesignerService, IInitializable, IDisposable
	{
		public string DownloadURL { get; private set; }

		readonly string _cachedApplicationDataDirectory;
		readonly string _partDesignerApplicationPathFile;
		private readonly CancellationTokenSource _cancellationTokenSource;

		readonly IURLOpener _urlOpener;
		private readonly IExternalLinksService _externalLinksService;

		public PartDesignerService(
			string localPartDesignerCacheDirectory,
			string partDesignerApplicationPathFile,
			IURLOpener urlOpener,
			IExternalLinksService externalLinksService
			)
		{
			_cachedApplicationDataDirectory = localPartDesignerCacheDirectory;
			_partDesignerApplicationPathFile = partDesignerApplicationPathFile;
			_urlOpener = urlOpener;
			_externalLinksService = externalLinksService;
			
			_cancellationTokenSource = new CancellationTokenSource();
		}

		public void OpenPartDesigner()
		{
			// The file's whole text is taken as the install directory. If the file is missing or
			// no launch happens, the download page opens, but only when a link for it exists.
			if (System.IO.File.Exists(_partDesignerApplicationPathFile))
			{
				var directory = System.IO.File.ReadAllText(_partDesignerApplicationPathFile);
				if (LauchPartDesigner(directory))
					return;
			}

			if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PartDesigner_DownloadPage, out var url))
			{
				_urlOpener.OpenURL(url);
			}
		}

		public void Initialize()
		{
			System.IO.Directory.CreateDirectory(_cachedApplicationDataDirectory);
		}

		public void Dispose()
		{
			_cancellationTokenSource.Cancel();
		}

		private bool LauchPartDesigner(string partDesignerPath)
		{
			if (!System.IO.Directory.Exists(partDesignerPath))
				return false;

			if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer)
			{
				// This changes the current directory for the whole process, and it happens only in
				// player builds.
				System.IO.Directory.SetCurrentDirectory(partDesignerPath);
			}

			var process = new System.Diagnostics.Process();
			process.StartInfo.CreateNoWindow = false;

			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				// On macOS the app bundle is looked up inside the directory. The first file under
				// Contents/MacOS is started directly, without the shell.
				var apps = System.IO.Directory.GetDirectories(partDesignerPath, "PartDesigner.app");
				if (apps == null || apps.Length == 0)
					return false;

				partDesignerPath = apps[0];

				partDesignerPath += "/Contents/MacOS";
				partDesignerPath = System.IO.Directory.GetFiles(partDesignerPath)[0];

				process.StartInfo.UseShellExecute = false;
			}
			else if (Application.platform == RuntimePlatform.WindowsEditor ||
			         Application.platform == RuntimePlatform.WindowsPlayer)
			{
				// The file name is appended straight onto the stored string, so the directory must
				// end with a separator. PartDesigner.exe is preferred over PartDesigner_32.exe.
				if (System.IO.File.Exists(partDesignerPath + "PartDesigner.exe"))
					partDesignerPath += "PartDesigner.exe";
				else if (System.IO.File.Exists(partDesignerPath + "PartDesigner_32.exe"))
					partDesignerPath += "PartDesigner_32.exe";
				else
					return false;

				process.StartInfo.UseShellExecute = true;
				// With shell execution on, the runas verb asks Windows to start the program
				// elevated.
				process.StartInfo.Verb = "runas";
			}

			process.StartInfo.FileName = partDesignerPath;
			process.Start();

			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				// After the launch on macOS, osascript runs this AppleScript to bring the
				// PartDesigner process to the front.
				var appleScript = @"tell application ""System Events""
					    tell process ""PartDesigner""
						    set frontmost to true
					    end tell
				    end tell";

				process = new System.Diagnostics.Process();
				process.StartInfo.FileName = "/usr/bin/osascript";
				process.StartInfo.Arguments = "-e '" + appleScript + "'";
				process.Start();
			}

			// True means a start was attempted, which keeps OpenPartDesigner from opening the
			// download page.
			return true;
		}
	}
}
