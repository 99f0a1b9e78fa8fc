/*
 * An empty ApplicationException subtype, raised and caught as a distinct error type.
 */
using System;

namespace CustomException
{
    public class UnverifiedEmailException : ApplicationException
    {
    }
}
