namespace Studio.UI
{
    /// <summary>
    /// A view that a controller drives.
    /// </summary>
    public interface IView
    {
        void Close();
    }
}
