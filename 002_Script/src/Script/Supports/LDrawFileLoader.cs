/*
 * Loads a model file chosen by its extension: zipped .io/.mo archives, LXF/LXFML through one of
 * two converters picked by a feature flag, or plain .ldr/.mpd. For archives it reads the info
 * file, custom parts, main model, thumbnail, instructions and reference images into one LDrawFile,
 * then hands the custom models, connectivity, colliders and path types to the shared services. If
 * that read throws, a second pass looks for model.ldr alone. Each loaded file then has its colours
 * fixed up before the callback receives it, or receives null. Terminate cancels the token given to
 * the LXF converter.
 */
using Ionic.Zip;
using LDDToLDrawConvert;
using Newtonsoft.Json;
using PartnerTool.LxfmlSupport;
using Script.FeatureManagement;
using Script.Physics;
using Script.Services;
using Studio.Application.Signals.FileState;
using Studio.Connectivity;
using Studio.DataModel;
using Studio.DataModel.Info;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Script.Supports
{
	public class LDrawFileLoader : ILDrawFileLoader
	{
		private readonly SignalBus _signalBus;
		private readonly ILxfmlConverter _lxfmlConverter;
		private readonly IFeatureFlags _featureFlags;
		private readonly IStudioFileInfoService _studioFileInfoService;
		private readonly Ins_InsData.Factory _insDataFactory;

		/// <summary>
		/// Receives the loaded file, or null when the extension is not handled, no model entry
		/// exists or loading fails.
		/// </summary>
		private System.Action<LDrawFile> _callback;
		private bool _isTerminated = false;
		private ILDDToLDrawConverter _lddLDrawConverter;
		private readonly System.Threading.CancellationTokenSource _lddCancellation = new System.Threading.CancellationTokenSource();
		private string _path;

		public LDrawFileLoader(IStudioFileInfoService studioFileInfoService, ILDrawFileLoader.InitializationData data, SignalBus signalBus, ILxfmlConverter lxfmlConverter, IFeatureFlags featureFlags, Ins_InsData.Factory insDataFactory, ILDDToLDrawConverter lddLDrawConverter)
		{
			_studioFileInfoService = studioFileInfoService;
			_path = data.Path;
			_callback = data.Callback;
			_signalBus = signalBus;
			_lxfmlConverter = lxfmlConverter;
			_featureFlags = featureFlags;
			_insDataFactory = insDataFactory;
			_lddLDrawConverter = lddLDrawConverter;
		}

		/// <summary>
		/// Runs the whole load synchronously and calls the callback at most once; an exception from
		/// ConvertLxfToLdr is not caught here, so it leaves this method before the callback runs.
		/// </summary>
		public void DoWork()
		{
			LDrawFile loadedLDrawFile = null;

			// Extensions are compared in lower case, so ".IO" and ".io" take the same path.
			if (_path.ToLower().EndsWith(".io") || _path.ToLower().EndsWith(".mo"))
			{
				try
				{
					ZipFile zipFile = new ZipFile(_path); // Use this instead of ZipFile.Read() for a long zip file with many files, as the latter loads all data into memory.

					zipFile.Password = "<zip-password>";
					ZipEntry thumbnailZipEntry = null, infoFileZipEntry = null, ldrZipEntry = null, insZipEntry = null,
						referenceImageJsonZipEntry = null;
					List<ZipEntry> insImageZipEntries = null, customPartZipEntries = null;
					Dictionary<string, ZipEntry> referenceImageCache = null;

					// Model entries overwrite each other in archive order: whichever of
					// modelv1.ldr or modelv2.ldr comes later wins, and model.ldr is taken only
					// when no model entry has been seen yet.
					foreach (ZipEntry zipEntry in zipFile.Entries)
					{
						if (zipEntry.FileName.Equals("thumbnail.png"))
						{
							thumbnailZipEntry = zipEntry;
						}

						else if (zipEntry.FileName.Equals("modelv1.ldr"))
						{
							ldrZipEntry = zipEntry;
						}

						// Add support for the brand-new version 2.
						else if (zipEntry.FileName.Equals("modelv2.ldr"))
						{
							ldrZipEntry = zipEntry;
						}

						// In case we couldn't find modelv2, let's find the old model.ldr as a fallback.
						else if (ldrZipEntry == null && zipEntry.FileName.Equals("model.ldr"))
						{
							ldrZipEntry = zipEntry;
						}
						else if (zipEntry.FileName.Equals("model.ins"))
						{
							insZipEntry = zipEntry;
						}
						else if (zipEntry.FileName.Equals(".info"))
						{
							infoFileZipEntry = zipEntry;
						}
						else if (zipEntry.FileName.Equals("referenceImages.json"))
						{
							referenceImageJsonZipEntry = zipEntry;
						}
						else if (zipEntry.FileName.StartsWith("ReferenceImages"))
						{
							// Keyed by bare file name; a second entry with the same name makes Add
							// throw, which sends the load into the outer catch and the fallback
							// pass.
							referenceImageCache ??= new Dictionary<string, ZipEntry>();
							referenceImageCache.Add(Path.GetFileName(zipEntry.FileName), zipEntry);
						}
						else if (zipEntry.FileName.StartsWith("ImageResource"))
						{
							insImageZipEntries ??= new List<ZipEntry>();
							insImageZipEntries.Add(zipEntry);
						}
						else if (zipEntry.FileName.StartsWith("CustomParts"))
						{
							// The list is created even for directory-only entries, so a
							// CustomParts folder with no files still reaches the loop below with
							// nothing to parse.
							customPartZipEntries ??= new List<ZipEntry>();
							if (!zipEntry.IsDirectory)
								customPartZipEntries.Add(zipEntry);
						}
					}

					if (ldrZipEntry == null)
					{
						// Leaving here skips the colour fix-ups and the updates of the shared
						// services below.
						_callback.Invoke(null);
						return;
					}

					MemoryStream outputStream = null;

					loadedLDrawFile = new LDrawFile();

					if (infoFileZipEntry != null)
					{
						outputStream = new MemoryStream();
						infoFileZipEntry.Extract(outputStream);
						string fileInfoText = null;
						outputStream.Position = 0;
						using (StreamReader fileInfoTextReader = new StreamReader(outputStream))
						{
							fileInfoText = fileInfoTextReader.ReadToEnd();
						}

						// StudioFileInfo is set only when the archive holds an .info entry.
						loadedLDrawFile.StudioFileInfo = _studioFileInfoService.ParseFileInfo(fileInfoText);
						outputStream.Close();
					}

					if (customPartZipEntries != null)
					{
						// Parts saved by versions before 2.24.2_1 (other than Editor) have their
						// connectivity parsed with 0 as the second argument, all others with 1.
						var isCustomPartsInWorld = loadedLDrawFile.StudioFileInfo.Version.version.VersionString != "Editor" &&
						                       VersionChecker.Compare(loadedLDrawFile.StudioFileInfo.Version.version, "2.24.2_1") < 0;
						foreach (ZipEntry customPartZipEntry in customPartZipEntries)
						{
							// Each custom part has its own try, so one broken part is logged and
							// skipped while the rest still load.
							try
							{
								outputStream = new MemoryStream();
								customPartZipEntry.Extract(outputStream);
								var fileName = customPartZipEntry.FileName.ToLower();
								if (fileName.EndsWith(".dat"))
								{
									LDrawModel newModel = new LDrawModel();
									newModel.IsCustomModelInIO = true;

									string[] linesArray = null;
									outputStream.Position = 0;
									using (StreamReader lxfmlStreamReader = new StreamReader(outputStream))
									{
										linesArray = lxfmlStreamReader.ReadToEnd().Split('\n');
									}

									if (newModel.initWithLines(linesArray, new Range(0, linesArray.Length)))
									{
										newModel.FileName = LDrawPathLibrary.extractFileNameFromPath(fileName);
										// NOTE: Models with duplicate names will overwrite each other, but this is ok
										//       since some of the space models do this already.
										loadedLDrawFile.CustomModelDic[newModel.FileName] = newModel;

										// Folders are checked in this order, so a path containing
										// both "/s/" and "/p/" is typed CUSTOM_SPACE; the type is
										// stored on the model and in the file's name-to-type map.
										if (fileName.Contains("/s/"))
										{
											newModel.ModelType = loadedLDrawFile.CustomNameToPathTypeMap[newModel.FileName] = LDrawPathLibrary.PathType.CUSTOM_SPACE;
										}
										else if (fileName.Contains("/p/"))
										{
											newModel.ModelType = loadedLDrawFile.CustomNameToPathTypeMap[newModel.FileName] = LDrawPathLibrary.PathType.CUSTOM_PRIMITIVE;
										}
										else
										{
											newModel.ModelType = loadedLDrawFile.CustomNameToPathTypeMap[newModel.FileName] = LDrawPathLibrary.PathType.CUSTOM;
										}
									}
								}
								else if (fileName.EndsWith(".conn"))
								{
									outputStream.Position = 0;
									var binaryReader = new BinaryReader(outputStream);
									ConnectivityFile file =
										TemporaryPhysicsService.Instance.ParseConnectivityFile(binaryReader, isCustomPartsInWorld ? 0 : 1);
									binaryReader.Close();

									// Keyed by file name without extension; a duplicate makes Add
									// throw into the per-part catch, so the first .conn of a name
									// is kept.
									loadedLDrawFile.CustomConnectivityDic.Add(
										Path.GetFileNameWithoutExtension(LDrawPathLibrary.extractFileNameFromPath(fileName)), file);
								}
								else if (fileName.EndsWith(".col"))
								{
									// preprocess the col to map the ID's to their meshes
									string[] linesArray = null;
									outputStream.Position = 0;
									using (StreamReader lxfmlStreamReader = new StreamReader(outputStream))
									{
										linesArray = lxfmlStreamReader.ReadToEnd().Split('\n');
									}

									// Parse and duplicate-key errors for a collider are logged
									// here and leave the other parts untouched.
									try
									{
										var file = TemporaryPhysicsService.Instance.ParseColliderFile(linesArray);

										loadedLDrawFile.CustomColliderDic.Add(
											Path.GetFileNameWithoutExtension(LDrawPathLibrary.extractFileNameFromPath(fileName)),
											file);
									}
									catch (System.Exception e)
									{
										Debug.LogException(e);
									}
								}

								outputStream.Close();
							}
							catch (System.Exception e)
							{
								Debug.LogError($"Error parsing file {customPartZipEntry.FileName}: {e}");
							}
						}
					}

					// The main model is read only after the custom models, connectivity and
					// colliders are stored in the file object.
					outputStream = new MemoryStream();
					ldrZipEntry.Extract(outputStream);
					outputStream.Position = 0;
					using (StreamReader ldrStreamReader = new StreamReader(outputStream))
					{
						loadedLDrawFile.initWithLines(ldrStreamReader.ReadToEnd().Split('\n'));
					}

					outputStream.Close();
					loadedLDrawFile.FilePath = _path;

					// thumbnail
					if (thumbnailZipEntry != null)
					{
						outputStream = new MemoryStream();
						thumbnailZipEntry.Extract(outputStream);
						// ToArray copies the whole stream whatever its position, so no rewind is
						// needed here.
						loadedLDrawFile.ThumbnailBytes = outputStream.ToArray();
						outputStream.Close();
					}

					// ins data
					if (insZipEntry != null)
					{
						loadedLDrawFile.InsData = _insDataFactory.Create();

						// First load the images so we can use them to update src
						if (insImageZipEntries != null)
						{
							foreach (ZipEntry entry in insImageZipEntries)
							{
								outputStream = new MemoryStream();
								entry.Extract(outputStream);
								// Images are stored under their full entry name, folder included,
								// unlike reference images which are keyed by bare name.
								loadedLDrawFile.InsData.ImageResources.AddImageDataWithId(entry.FileName, outputStream.ToArray());
								outputStream.Close();
							}
						}

						outputStream = new MemoryStream();
						insZipEntry.Extract(outputStream);
						loadedLDrawFile.InsData.InitWithByteArray(loadedLDrawFile, outputStream.ToArray());
						outputStream.Close();
					}

					// Reference images
					if (referenceImageJsonZipEntry != null)
					{
						// A reference image list with no image entries is logged and the list is
						// ignored.
						if (referenceImageCache == null)
						{
							Debug.LogError("File " + Path.GetFileName(_path) +
							               " has a reference image list but no saved images.");
						}
						else
						{
							try
							{
								using (MemoryStream outputStreamForReferenceImages = new MemoryStream())
								{
									referenceImageJsonZipEntry.Extract(outputStreamForReferenceImages);
									outputStreamForReferenceImages.Position = 0;
									using (StreamReader referenceImageJsonStreamReader =
									       new StreamReader(outputStreamForReferenceImages))
									{
										// Each listed image is matched by ImageName against the
										// bare file names gathered earlier; missing ones are
										// logged and skipped, while a JSON or extraction error
										// ends the whole reference image step through the catch
										// below.
										foreach (var ri in JsonConvert.DeserializeObject<ReferenceImage[]>(referenceImageJsonStreamReader
											         .ReadToEnd()))
										{
											var referenceImageName = ri.ImageName;

											ZipEntry zipEntry;
											if (!referenceImageCache.TryGetValue(referenceImageName, out zipEntry))
											{
												Debug.LogError("Reference image file " + referenceImageName + " does not exist in file " +
												               Path.GetFileName(_path));
											}
											else
											{
												using (MemoryStream outputStreamFoReferenceImage = new MemoryStream())
												{
													zipEntry.Extract(outputStreamFoReferenceImage);
													var imageBytes = outputStreamFoReferenceImage.ToArray();
													ri.TextureData = imageBytes;
													loadedLDrawFile.ReferenceImages.Add(ri);
												}
											}
										}
									}
								}
							}
							catch (System.Exception e)
							{
								Debug.LogException(e);
							}
						}
					}

					zipFile.Dispose();
				}
				catch (System.Exception e)
				{
					// Any exception from the full read is logged and a reduced read is tried that
					// only looks for model.ldr.
					Debug.LogException(e);

					// Just try as if it's ldr, not lmo extension.
					try
					{
						ZipFile zipFile = new ZipFile(_path);
						ZipEntry ldrZipEntry = null;

						// This pass recognises only an entry named exactly model.ldr; the
						// thumbnail and all other entries are ignored, so no info, custom parts or
						// images are loaded.
						foreach (ZipEntry zipEntry in zipFile.Entries)
						{
							if (zipEntry.FileName.Equals("thumbnail.png"))
							{
								// Ignore
							}
							else if (zipEntry.FileName.Equals("model.ldr"))
							{
								ldrZipEntry = zipEntry;
							}
						}

						if (ldrZipEntry == null)
						{
							_callback.Invoke(null);
							return;
						}

						{
							MemoryStream outputStream = new MemoryStream();
							ldrZipEntry.Extract(outputStream); // extracting entries one by one like this uses significantly less memory.

							loadedLDrawFile = new LDrawFile();

							outputStream.Position = 0;
							using (StreamReader ldrStreamReader = new StreamReader(outputStream))
							{
								loadedLDrawFile.initWithLines(ldrStreamReader.ReadToEnd().Split('\n'));
							}

							outputStream.Close();

							loadedLDrawFile.FilePath = _path;

							zipFile.Dispose();
						}
					}
					catch
					{
						// A failure in the fallback pass is not logged and leaves the result null.
						loadedLDrawFile = null;
					}
				}

				if (loadedLDrawFile != null)
				{
					// Only archive loads reach this block, so the shared services receive this
					// file's custom models, connectivity, colliders and path-type map, while other
					// formats leave them as they were.
					ModelLibrary.Instance.LoadedCustomLDrawModels = loadedLDrawFile.CustomModelDic;
					ConnectivityDatabaseService.Instance.UpdateLoadedFileCustomPhysics(loadedLDrawFile.CustomConnectivityDic);
					ColliderDatabaseService.Instance.UpdateLoadedFileCustomPhysics(loadedLDrawFile.CustomColliderDic);

					LDrawPathLibrary.Instance.customNameToPathTypeMap = loadedLDrawFile.CustomNameToPathTypeMap;
				}
			}
			else if (_path.ToLower().EndsWith(".lxf") || _path.ToLower().EndsWith(".lxfml"))
			{
				// With the flag on, conversion errors are logged and the result becomes null; with
				// it off, the LDD converter runs with the cancellation token and forwards progress
				// as signals.
				if (_featureFlags.GetFlag(OptionalFeature.LXFML90Lite))
				{
					try
					{
						loadedLDrawFile = _lxfmlConverter.Convert(_path);
					}
					catch (System.Exception e)
					{
						Debug.LogError($"Error converting LXFML file: {e}");
						loadedLDrawFile = null;
					}
				}
				else
				{
					// Progress<T> runs its handler on the synchronization context captured at
					// creation, or on the thread pool when there is none.
					var progress = new System.Progress<Studio.DataModel.Info.BasicProgressData>(p =>
					{
						_signalBus.TryFire(new FileLoadingProgressChangedSignal(p.Text, p.ProgressValue, p.Total));
					});

					loadedLDrawFile = new LDrawFile();
					loadedLDrawFile.initWithLines(_lddLDrawConverter.ConvertLxfToLdr(_path, _lddCancellation.Token, progress).Split('\n'));
					loadedLDrawFile.FilePath = _path;
				}
			}
			else if (_path.ToLower().EndsWith(".ldr") || _path.ToLower().EndsWith(".mpd"))
			{
				// Plain LDraw and MPD files are read directly by the LDrawFile constructor; any
				// other extension leaves the result null.
				loadedLDrawFile = new LDrawFile(_path);
			}

			if (loadedLDrawFile != null)
			{
				var version = loadedLDrawFile.StudioFileInfo;
				UpdateColorsForFilesOlderThanVersion2_1_3(loadedLDrawFile);
			}

			// Called even for a null result, which the helper returns from at once.
			UpdateCurrentColorUsagesInUserLevelSubModels(loadedLDrawFile);

			_callback.Invoke(loadedLDrawFile);
		}

		private static void UpdateCurrentColorUsagesInUserLevelSubModels(LDrawFile lDrawFile)
		{
			if (lDrawFile == null)
			{
				return;
			}

			UpdateCurrentColorUsagesInUserLevelSubModels(lDrawFile.SubModels);
		}

		/// <summary>
		/// Fills in parts whose colour code is 16 from the colour given to their parent submodel.
		/// Submodels are visited parent first; a first pass maps each referenced name, in lower
		/// case, to its last explicit colour. Then each user-level submodel after the root copies
		/// the colour recorded under its own name into its 16-coloured parts and records it for
		/// those parts' names. Example: the root places a.ldr in colour 4, a.ldr places b.ldr in 16
		/// and b.ldr holds a brick in 16; a.ldr's b.ldr becomes 4, and later b.ldr's brick becomes
		/// 4.
		/// </summary>
		public static void UpdateCurrentColorUsagesInUserLevelSubModels(List<LDrawModel> subModels)
		{
			var sortedSubModels = SortSubModelsSoThatParentComesFirst(subModels);

			var fileNameToColorCode = new Dictionary<string, int>();
			foreach (var subPart in sortedSubModels.SelectMany(s => s.SubLDrawPartsList))
			{
				if (subPart.ColorCode != 16)
				{
					fileNameToColorCode[subPart.PartName.ToLower()] = subPart.ColorCode;
				}
			}

			// Starting at 1 keeps the root model, which is first in the sorted list, unchanged.
			for (int index = 1; index < sortedSubModels.Count; index++)
			{
				var subModel = sortedSubModels[index];
				if (subModel.IsUserLevelSubModel)
				{
					var key = subModel.FileName.ToLower();
					foreach (var subPart in subModel.SubLDrawPartsList)
					{
						if (subPart.ColorCode == 16)
						{
							if (fileNameToColorCode.TryGetValue(key, out var colorCode))
							{
								subPart.ColorCode = colorCode;
								fileNameToColorCode[subPart.PartName.ToLower()] = subPart.ColorCode;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Orders submodels breadth first from subModels[0], following references to user-level
		/// submodels after the first, matched by lower-case name. Submodels not reachable from the
		/// first model are left out, so the colour pass never touches them. The list must hold at
		/// least one model.
		/// </summary>
		private static List<LDrawModel> SortSubModelsSoThatParentComesFirst(List<LDrawModel> subModels)
		{
			var subNameToModel = new Dictionary<string, LDrawModel>();
			for (int index = 1; index < subModels.Count; index++)
			{
				var subModel = subModels[index];
				if (subModel.IsUserLevelSubModel)
				{
					subNameToModel[subModel.FileName.ToLower()] = subModel;
				}
			}

			var processedFileNames = new HashSet<string>();
			var queue = new Queue<LDrawModel>();
			queue.Enqueue(subModels[0]);

			var sortedSubModels = new List<LDrawModel>();
			while (queue.Count > 0)
			{
				var currentSubModel = queue.Dequeue();
				processedFileNames.Add(currentSubModel.FileName);
				sortedSubModels.Add(currentSubModel);

				foreach (var subPart in currentSubModel.SubLDrawPartsList)
				{
					var key = subPart.PartName.ToLower();
					if (processedFileNames.Contains(key))
					{
						continue;
					}

					if (subNameToModel.TryGetValue(key, out var subModel))
					{
						queue.Enqueue(subModel);
					}
				}
			}

			return sortedSubModels;
		}

		/// <summary>
		/// For older files, remaps a fixed set of colour codes in every part of every submodel to
		/// their new codes; any other code stays as it is.
		/// </summary>
		private static void UpdateColorsForFilesOlderThanVersion2_1_3(LDrawFile ldrawFile)
		{
			// Files without a version, from the editor or from version 2.1.3_2 onward keep their colors unchanged.
			if (ldrawFile.StudioFileInfo.Version == null || ldrawFile.StudioFileInfo.Version.version.ToString() == "Editor" || VersionChecker.Compare(ldrawFile.StudioFileInfo.Version.version, "2.1.3_2") >= 0)
			{
				return;
			}
			foreach (LDrawModel subModel in ldrawFile.SubModels)
			{
				foreach (LDrawPart subLDrawPart in subModel.SubLDrawPartsList)
				{
					switch (subLDrawPart.ColorCode)
					{
						case 10001: subLDrawPart.ColorCode = 329; break;
						case 10002: subLDrawPart.ColorCode = 509; break;
						case 10003: subLDrawPart.ColorCode = 100003; break;
						case 10004: subLDrawPart.ColorCode = 302; break;
						case 10005: subLDrawPart.ColorCode = 339; break;
						case 10006: subLDrawPart.ColorCode = 231; break;
						case 10007: subLDrawPart.ColorCode = 100007; break;
						case 10008: subLDrawPart.ColorCode = 353; break;
						case 10009: subLDrawPart.ColorCode = 100009; break;
						case 10010: subLDrawPart.ColorCode = 285; break;
						case 10011: subLDrawPart.ColorCode = 366; break;
						default: break;
					}
				}
			}
		}

		/// <summary>
		/// Cancelling the shared token reaches only a conversion started through ConvertLxfToLdr
		/// with that token.
		/// </summary>
		public void Terminate()
		{
			_isTerminated = true;

			if (_lddLDrawConverter != null)
			{
				_lddCancellation.Cancel();
			}
		}
	}
}
