using System;

namespace Script.Services
{
    /// <summary>
    /// Monitors NPS invitations
    /// </summary>
    public interface INPSService
    {
        /// <summary>
        /// Shows the survey invitation if survey requirements are met.
        /// </summary>
        /// <param name="callback"> Called if invitation was not displayed. </param>
        void ShowInvitation(Action callback = null);
    }
}
