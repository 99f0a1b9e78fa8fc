using Cysharp.Threading.Tasks;
using Script.UI_Script;

namespace Script.Services {
	/// <summary>
	/// Reads and writes the file info for IO files.
	/// </summary>
	public interface IStudioFileInfoService {
		/// <summary>
		/// Loads the file info of the given IO file.
		/// </summary>
		/// <param name="ioFilePath">The IO file path.</param>
		UniTask<StudioFileInfo> LoadFileInfo(string ioFilePath);
		
		/// <summary>
		/// Parses an IO file info string into a StudioFileInfo object.
		/// </summary>
		/// <param name="infoStr">IO File Info string for single line</param>
		StudioFileInfo ParseFileInfo(string infoStr);
		
		/// <summary>
		/// Writes a StudioFileInfo object to a string.
		/// </summary>
		/// <param name="studioFileInfo">The file info to write.</param>
		string WriteFileInfoToString(StudioFileInfo studioFileInfo);
	}
}
