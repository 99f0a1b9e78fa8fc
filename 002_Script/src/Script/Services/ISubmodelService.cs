using Script.UndoRedo;
using Cysharp.Threading.Tasks;
using UnityEngine;
using System.Collections.Generic;
using Label = Represent.Label;

namespace Script.Services
{
	/// <summary>
	/// Moves parts into submodels.
	/// </summary>
	public interface ISubmodelService
	{
		/// <summary>
		/// Returns if the given parts can move into the given submodel.
		/// </summary>
		bool CanMovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel);

		/// <summary>
		/// The dialog version is asynchronous and awaits the user's answer; use
		/// CanMovePartsIntoSubmodel to check first.
		/// </summary>
		UniTask<bool> MovePartsIntoSubmodelWithDialog(IEnumerable<LDrawPart> parts, LDrawPart submodel,
		                                              UndoType undoType);
		
		/// <summary>
		/// Attempts to move the passed parts into the passed submodel.
		/// </summary>
		bool MovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType,
		                          bool unlink);
	}
}
