using System;
using System.Net;

namespace Studio.BFF.API
{
    /// <summary>
    /// A backend call that failed, with the status and the error text when there was a response.
    /// </summary>
    public class StudioWebServiceException : Exception
    {
        public StudioWebServiceException(string message) : base(message)
        {
        }

        public StudioWebServiceException(string message, HttpStatusCode statusCode, string errorText)
            : base($"{message} ({(int)statusCode}: {errorText})")
        {
            StatusCode = statusCode;
            ErrorText = errorText;
        }

        public StudioWebServiceException(string message, int statusCode, string errorText)
            : this(message, (HttpStatusCode)statusCode, errorText)
        {
        }

        public HttpStatusCode StatusCode { get; }

        public string ErrorText { get; }
    }
}
