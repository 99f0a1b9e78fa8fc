using System;

namespace Studio.Common.Client
{
    /// <summary>
    /// A backend call that could not reach the server.
    /// </summary>
    public class ConnectionException : Exception
    {
    }
}
