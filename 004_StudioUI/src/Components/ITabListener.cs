namespace Studio.UI.Components
{
    /// <summary>
    /// Told when its tab becomes the current one and when it stops being it.
    /// </summary>
    public interface ITabListener
    {
        void Activate();

        void Deactivate();
    }
}
