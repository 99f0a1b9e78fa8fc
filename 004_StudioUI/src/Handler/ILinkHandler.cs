namespace Studio.UI.Handler
{
    /// <summary>
    /// Opens a link that a view shows.
    /// </summary>
    public interface ILinkHandler
    {
        void OpenLink(string link);
    }
}
