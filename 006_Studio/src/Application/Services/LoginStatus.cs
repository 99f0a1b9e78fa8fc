/*
 * Login outcomes; BffAccessTokenService returns Success, AlreadyLoggingIn, InvalidParameter,
 * AccountNotLinked and Undefined.
 */
namespace Studio.Application.Services
{
    public enum LoginStatus
    {
        Success,
        AlreadyLoggingIn,
        InvalidParameter,
        PasswordReset,
        AccountRecovery,
        BlockedMachine,
        InvalidAccountForBetaService,
        Timeout,
        Undefined,
        AccountNotLinked,
    }
}
