using Script.UndoRedo;

namespace Script.Services
{
	/// <summary>
	/// A service which can assign custom names to IRenameables.
	/// </summary>
	public interface IRenameableService
	{
		/// <summary>
		/// Attempts to set a custom name to the given renameable.
		/// </summary>
		bool SetCustomName(IRenameable renameable, string newName, UndoType undoType);
	}
}
