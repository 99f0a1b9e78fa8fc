namespace PriviNex.Studio.PriviNexAPI
{
    /// <summary>
    /// The outcome of a file request: whether the server answered with a success code.
    /// </summary>
    public class FileResponse
    {
        public FileResponse(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        public bool HadSuccessCode => StatusCode >= 200 && StatusCode < 300;
    }
}
