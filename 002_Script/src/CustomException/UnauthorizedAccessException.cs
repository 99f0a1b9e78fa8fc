/*
 * An ApplicationException subtype with no members, so callers can catch it separately from other
 * errors.
 */
using System;

namespace CustomException
{
    public class UnauthorizedAccessException : ApplicationException
    {
    }
}
