using Studio.DataModel.BackendData;

namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired on each sign-in and sign-out; LoggedInUser is null when signed out.
    /// </summary>
    public class LoginStateChangedSignal
    {
        public User LoggedInUser { get; set; }
    }
}
