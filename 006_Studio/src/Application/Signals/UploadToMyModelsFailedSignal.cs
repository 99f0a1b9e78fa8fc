namespace Studio.Application.Signals
{
    /// <summary>
    /// Fired when uploading the loaded model to My Models has failed.
    /// </summary>
    public class UploadToMyModelsFailedSignal
    {
    }
}
