/*
 * Addresses of account web pages, downloaded for a culture and client id and bound to the
 * properties by name.
 */
using System;

namespace LEGO.IntegrationSDK.Base.Configuration
{
    public class UrlConfiguration : GenericConfiguration
    {
        /// <summary>
        /// Each property binds case-insensitively to the JSON key of the same name, and an absent
        /// key leaves it null.
        /// </summary>
        public virtual Uri RegisterPlayAccountPage { get; private set; }
        public virtual Uri RegisterAccountPage { get; private set; }
        public virtual Uri EditAccountPage { get; private set; }
        public virtual Uri UpgradeAccountPage { get; private set; }
        public virtual Uri RegisterChildAccountPage { get; private set; }
        public virtual Uri DeleteLiteAccountPage { get; private set; }
        public virtual Uri DeleteAccountPage { get; private set; }
    }
}
