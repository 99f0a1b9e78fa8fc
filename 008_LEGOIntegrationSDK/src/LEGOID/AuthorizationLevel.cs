/*
 * Account tiers; IHttpService and IAuthenticationProvider take the level as a plain int.
 */
namespace LEGO.IntegrationSDK.LEGOID
{
    public enum AuthorizationLevel
    {
        None = 0,
        PlayAccount = 10,
        EmailVerified = 20
    }
}
