using System;

namespace Studio.Common.Client
{
    /// <summary>
    /// A backend call that ended with a status other than 2xx.
    /// </summary>
    public class APIException : Exception
    {
        public APIException(int errorCode, string message, object errorContent = null) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }

        public int ErrorCode { get; }

        public object ErrorContent { get; }
    }
}
