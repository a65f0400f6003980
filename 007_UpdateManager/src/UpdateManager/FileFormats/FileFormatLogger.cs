/*
 * Collects errors, warnings and exceptions in memory instead of writing them anywhere, so a caller
 * can inspect them after an operation. Each message is formatted with string.Format when it is
 * logged, so a format string that does not match its arguments throws at the logging call. Count
 * adds the three counts, e.g. 2 errors, 1 warning and no exceptions give 3.
 */
using System;
using System.Collections.Generic;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats
{
    public class FileFormatLogger : ILogger
    {
        readonly List<string> errors = new List<string>();
        readonly List<string> warnings = new List<string>();
        readonly List<Tuple<Exception, string>> exceptions = new List<Tuple<Exception, string>>();

        public uint Count
        {
            get
            {
                return ErrorCount + WarningCount + ExceptionCount;
            }
        }
        
        #region Error handling
        public void Error(string format, params object[] args)
        {
            errors.Add(string.Format(format, args));
        }

        public IEnumerable<string> EnumerateErrors()
        {
            // These enumerators read the live lists lazily, so logging while one is being iterated
            // makes the list throw InvalidOperationException.
            foreach (var error in errors)
            {
                yield return error;
            }
        }

        public uint ErrorCount
        {
            get
            {
                return (uint)errors.Count;
            }
        }
        #endregion

        #region Warning handling
        public void Warning(string format, params object[] args)
        {
            warnings.Add(string.Format(format, args));
        }

        public IEnumerable<string> EnumerateWarnings()
        {
            foreach (var warning in warnings)
            {
                yield return warning;
            }
        }

        public uint WarningCount
        {
            get
            {
                return (uint)warnings.Count;
            }
        }
        #endregion

        #region Exception handling
        public void Exception(Exception exception, string format, params object[] args)
        {
            // The exception object is kept next to its formatted message instead of being turned
            // into text.
            exceptions.Add(new Tuple<Exception, string>(exception, string.Format(format, args)));
        }

        public IEnumerable<Tuple<Exception, string>> EnumerateExceptions()
        {
            foreach (var exceptionTuple in exceptions)
            {
                yield return exceptionTuple;
            }
        }

        public uint ExceptionCount
        {
            get
            {
                return (uint)exceptions.Count;
            }
        }
        #endregion
    }
}
