using System;

namespace Studio.Application.Exceptions
{
    /// <summary>
    /// The host of a URL could not be resolved.
    /// </summary>
    public class FailToResolveURLException : Exception
    {
        public FailToResolveURLException(string url) : base("Failed to resolve " + url)
        {
            Url = url;
        }

        public string Url { get; }
    }
}
