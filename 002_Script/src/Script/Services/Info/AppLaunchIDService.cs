/*
 * Gives each instance one random identifier, formatted as 32 hex digits without dashes.
 */
using System;

namespace Script.Services.Info
{
    public class AppLaunchIDService : IAppLaunchIDService
    {
        public string CurrentAppLaunchID { get; } = Guid.NewGuid().ToString("N");
    }
}
