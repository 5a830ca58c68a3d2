/*
 * Log severity, ascending from Info to Exception.
 */
using System;

namespace AssemblyCSharp
{
    public enum LogLevel
    {
        Info,
        Warning,
        Error,
        Exception
    }
}
