using System;
using UnityEngine;

namespace Script.Services.Info
{
    /// <summary>
    /// The running application's version (the player's version string); this build is a release.
    /// </summary>
    public class AppVersionService : IAppVersionService
    {
        public bool IsEarlyAccess => false;

        public Version AppVersion => Version.Parse(Application.version);
    }
}
