namespace Script.Tutorial
{
    /// <summary>
    /// Starts the guided tutorial.
    /// </summary>
    public interface ITutorialManager
    {
        void StartTutorial();
    }
}
