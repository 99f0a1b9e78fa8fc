using System;
using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// The sign-in dialog: user name, password and "stay signed in".
    /// </summary>
    public interface ILoginDialog : IView
    {
        public struct LoginInfo
        {
            public string Username { get; set; }

            public string Password { get; set; }

            public bool StayLoggedIn { get; set; }
        }

        public enum StateType
        {
            Default,
            Error,
            InProgress,
            Success
        }

        StateType State { get; set; }

        /// <summary>
        /// Raised when the dialog is closed before a successful sign-in.
        /// </summary>
        event Action Cancelled;

        event Action<LoginInfo> Submitted;

        public class Factory : Zenject.PlaceholderFactory<LoginInfo, ILoginDialog>
        {
        }
    }
}
