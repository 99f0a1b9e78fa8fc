/*
 * Lists the ways initialization can run; Initial is the only value.
 */
namespace Studio.Application.Configuration
{
    public enum InitializationType
    {
        Initial
    }
}
