// Stand-in for Zenject: the exception thrown for binding, resolving and signal errors.
using System;

namespace Zenject
{
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
        public ZenjectException(string message, Exception innerException) : base(message, innerException) { }
    }
}
