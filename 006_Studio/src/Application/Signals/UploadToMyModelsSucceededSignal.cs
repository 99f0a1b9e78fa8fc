namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired when uploading the loaded model to My Models has succeeded.
    /// </summary>
    public class UploadToMyModelsSucceededSignal
    {
    }
}
