/*
 * Extension that reports a character span as empty when it has no characters.
 */
using System;

namespace Script.Supports
{
    public static class ReadOnlySpanExtension
    {
        public static bool IsEmptyOrNull(this ReadOnlySpan<char> input) => input == null || input.IsEmpty;
    }
}
