using System;

namespace Studio.Application.Exceptions
{
    /// <summary>
    /// A download from a URL failed.
    /// </summary>
    public class DownloadFailureException : Exception
    {
        public DownloadFailureException(string message, string url) : base(message + " (" + url + ")")
        {
            Url = url;
        }

        public string Url { get; }
    }
}
