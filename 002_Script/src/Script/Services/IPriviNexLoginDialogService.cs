using System;

namespace Script.Services
{
	/// <summary>
	/// Shows the PriviNex login dialog.
	/// </summary>
	public interface IPriviNexLoginDialogService
	{
		/// <summary>
		/// Both callbacks are optional and may be null.
		/// </summary>
		void ShowLogin(Action loginSuccessCallback = null, Action loginCancelCallback = null, bool autoClose = false);

		/// <summary>
		/// Runs the action directly or after login, going by the name and the cancel callback.
		/// </summary>
		void DoLoggedInAction(Action loggedInAction = null, Action loginCancelCallback = null);
	}
}
