/*
 * Read-only user profile fields, including account level and adult flag, plus an Avatar texture
 * that can be set.
 */
using UnityEngine;

namespace LEGO.IntegrationSDK.LEGOID.Profile
{
    public interface IUserProfile
    {
        string DisplayName { get; }

        string Username { get; }

        string Country { get; }

        AuthorizationLevel AccountLevel { get; }

        string UserID { get; }
        
        Texture2D Avatar { get; set; }
        
        string[] Consents { get; }
        
        bool IsAdult { get; }
    }
}
