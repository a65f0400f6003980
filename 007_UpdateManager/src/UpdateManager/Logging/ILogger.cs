/*
 * Contract for a logger that keeps errors, warnings and exceptions as separate kinds, each with
 * its own count and enumeration. Exceptions are stored paired with their message, and every entry
 * is given as a format string with arguments.
 */
namespace UpdateManager.Logging
{
    using SharedLibrary.IO;
    using System;
    using System.Collections.Generic;
    public interface ILogger
    {
        uint Count { get; }
        void Error(string format, params object[] args);
        IEnumerable<string> EnumerateErrors();
        uint ErrorCount { get; }
        void Warning(string format, params object[] args);
        IEnumerable<string> EnumerateWarnings();
        uint WarningCount { get; }
        void Exception(Exception exception, string format, params object[] args);
        IEnumerable<Tuple<Exception, string>> EnumerateExceptions();
        uint ExceptionCount { get; }
    }
}
