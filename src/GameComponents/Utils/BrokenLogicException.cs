/*
 * Message is format filled by string.Format; mismatched placeholders throw FormatException.
 */
using System;

public class BrokenLogicException : Exception
{
    public BrokenLogicException(string format, params object[] args)
        : base(string.Format(format, args))
    {
    }
}
