using System.Collections.Generic;
using Represent;
using Script.UndoRedo;

namespace Script.Services
{
	/// <summary>
	/// A service which can affect which ISelectables are hidden in the 3D scene
	/// </summary>
	public interface ISelectableHidingService
	{
		/// <summary>
		/// Hides or shows the given selectables. Hidden selectables are not selectable
		/// and cannot be edited in any way. Attempting to directly modify the visibility of a selectable
		/// that was hidden through this service will not change its visibility.
		/// </summary>
		bool SetSelectablesHidden(IEnumerable<ISelectable> selectables, bool isHidden, UndoType undoType);

		/// <summary>
		/// Locks or unlocks the given selectables. Locked selectables are not selectable
		/// or editable in the 3D scene, but can still be deleted or colored. Attempting to directly modify the lock
		/// state of a selectable that is locked by this service will not change its lock state.
		/// </summary>
		bool SetSelectablesLocked(IEnumerable<ISelectable> selectables, bool isLocked, UndoType undoType);
	}
}
