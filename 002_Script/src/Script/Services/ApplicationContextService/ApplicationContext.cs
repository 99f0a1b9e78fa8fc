namespace Script.Services.ApplicationContextService
{
    /// <summary>
    /// What the program is doing now, as IApplicationContextService reports it; nothing reads its
    /// parts yet.
    /// </summary>
    public class ApplicationContext
    {
    }
}
