/*
 * Gives callers the current ApplicationContext through one getter method.
 */
namespace Script.Services.ApplicationContextService
{
    public interface IApplicationContextService
    {
        ApplicationContext GetApplicationContext();
    }
}
