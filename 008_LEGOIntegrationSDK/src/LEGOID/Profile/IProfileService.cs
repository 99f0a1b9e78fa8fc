/*
 * Downloads the user profile, exposes it as UserProfile, raises an update event, and clears it.
 */
using System;
using System.Threading.Tasks;

namespace LEGO.IntegrationSDK.LEGOID.Profile
{
    public interface IProfileService
    {
        void Initialize();

        event Action OnProfileUpdateEvent;

        Task<IUserProfile> Download();

        IUserProfile UserProfile { get; }

        void Clear();
    }
}
