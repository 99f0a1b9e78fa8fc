using Cysharp.Threading.Tasks;
using System;

namespace Script.Services
{
	/// <summary>
	/// Syncs the My Collection parts palette.
	/// </summary>
	public interface IMyCollectionPartsPaletteService
	{
		UniTask<bool> UpdatePaletteAsync();
		void CheckAndShowInformingDialog();
		void ShowRemoveMyCollectionPaletteDialog();

		/// <summary>
		/// Raised after the My Collections parts palette has been updated.
		/// </summary>
		event Action MyCollectionPartsPaletteSynced;
	}
}
