/*
 * Static front end that routes log entries to every registered ILogger. Level methods build a
 * LogEntry and pass it to Log, and the overloads taking a domain id first check LogDomains. Adding
 * the first logger creates a QueuedValuesProcessor wired to ProcessLogEntry, and removing the last
 * disposes it. Log forwards only while that queue exists. All of this shared state is guarded by
 * the lock on the loggers list.
 */
namespace ZALRIVO.Common.Logging
{
    using System;
    using System.Collections.Generic;
    using ZALRIVO.Common.Threading.Queues;

    public class Logger
    {
        /// <summary>
        /// Lets a caller supply the format and parameters through out arguments, built only when
        /// the Debug call actually runs.
        /// </summary>
        public delegate void GetLogMessageDelegate(out string messageFormat, out object[] parameters);

        #region Public static methods

        public static void Log(LogEntry logEntry)
        {
            if (logEntry != null)
            {
                lock (loggers)
                {
                    // The queue exists only while at least one logger is registered, so entries
                    // logged before the first AddLogger or after the last removal are dropped
                    // here.
                    if (logEntryQueue != null)
                    {
                        // Debug entries are discarded unless a debugger is attached, even when the
                        // calling code was built with DEBUG.
                        if (logEntry.Type == LoggerEntryType.Debug && !System.Diagnostics.Debugger.IsAttached)
                            return;
                        if (loggers.Count > 0)
                        {
                            foreach (ILogger logger in loggers)
                            {
                                try
                                {
                                    // Each logger runs synchronously on the caller's thread while
                                    // the lock is held, so a slow logger delays every other thread
                                    // that logs.
                                    logger.AddEntry(logEntry);
                                }
                                catch { } // Just ignore any exceptions caused by a logging system
                            }
                        }
                        else // Write to system console
                        {
                            if (logEntry.Exception == null)
                                Console.WriteLine("{0}: {1}", logEntry.Type.ToString().ToUpper(), logEntry.Message);
                            else
                                Console.WriteLine("{0}: {1}. Exception: {2}", logEntry.Type.ToString().ToUpper(), logEntry.Message, logEntry.Exception.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Conditional("DEBUG") removes these calls, including evaluation of their arguments, from
        /// callers compiled without the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Debug(string messageFormat, params object[] parameters)
        {
            Log(new LogEntry(LoggerEntryType.Debug, messageFormat, parameters));
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Debug(Guid logDomainId, string messageFormat, params object[] parameters)
        {
            // The domain is checked before the entry is built, so a disabled domain costs only a
            // set lookup.
            if (LogDomains.IsEnabled(logDomainId))
                Log(new LogEntry(LoggerEntryType.Debug, messageFormat, parameters));
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Debug(GetLogMessageDelegate getLogMessage)
        {
            if (getLogMessage != null)
            {
                string messageFormat;
                object[] parameters;
                // The delegate is invoked once to fill in the format and parameters; a null
                // delegate logs nothing.
                getLogMessage(out messageFormat, out parameters);
                Log(new LogEntry(LoggerEntryType.Debug, messageFormat, parameters));
            }
        }

        public static void Info(string messageFormat, params object[] parameters)
        {
            Log(new LogEntry(LoggerEntryType.Info, messageFormat, parameters));
        }

        public static void Info(Guid logDomainId, string messageFormat, params object[] parameters)
        {
            if (LogDomains.IsEnabled(logDomainId))
                Log(new LogEntry(LoggerEntryType.Info, messageFormat, parameters));
        }

        public static void Error(string messageFormat, params object[] parameters)
        {
            Log(new LogEntry(LoggerEntryType.Error, messageFormat, parameters));
        }

        public static void Error(Guid logDomainId, string messageFormat, params object[] parameters)
        {
            if (LogDomains.IsEnabled(logDomainId))
                Log(new LogEntry(LoggerEntryType.Error, messageFormat, parameters));
        }

        public static void Error(Exception exception, string messageFormat, params object[] parameters)
        {
            Log(new LogEntry(LoggerEntryType.Error, exception, messageFormat, parameters));
        }

        public static void Error(Guid logDomainId, Exception exception, string messageFormat, params object[] parameters)
        {
            if (LogDomains.IsEnabled(logDomainId))
                Log(new LogEntry(LoggerEntryType.Error, exception, messageFormat, parameters));
        }

        public static void Warning(string messageFormat, params object[] parameters)
        {
            Log(new LogEntry(LoggerEntryType.Warning, messageFormat, parameters));
        }

        public static void Warning(Guid logDomainId, string messageFormat, params object[] parameters)
        {
            if (LogDomains.IsEnabled(logDomainId))
                Log(new LogEntry(LoggerEntryType.Warning, messageFormat, parameters));
        }

        public static void Tsnbp(string message)
        {
            // The message is used as a format string with no parameters, so any braces in it are
            // parsed as format items when Message is read.
            Log(new LogEntry(LoggerEntryType.Tsnbp, message));
        }

        public static void ProgrammingError(string messageFormat, params object[] parameters)
        {
            // Recorded with the ordinary Error type.
            Log(new LogEntry(LoggerEntryType.Error, messageFormat, parameters));
        }
        #endregion Public static methods

        #region Multi-threaded Logging

        public static void EnableThreadedLogging()
        {
            // Storing the flag lets AddLogger apply threaded processing to a queue it creates
            // later.
            threadedProcessingEnabled = true;
            lock (Logger.loggers)
            {
                if (logEntryQueue != null)
                    logEntryQueue.EnableThreadedProcessing(null);
            }
        }

        public static void DisableThreadedProcessing()
        {
            // Cleared first so that a queue created by a later AddLogger stays unthreaded.
            threadedProcessingEnabled = false;
            lock (Logger.loggers)
            {
                if (logEntryQueue != null)
                    logEntryQueue.DisableThreadedProcessing();
            }
        }
        #endregion Multi-threaded Logging

        #region Logger(s) management
        /// <summary>
        /// Registered sinks; this list is also the lock object for all static state here, including
        /// the queue reference.
        /// </summary>
        private static readonly List<ILogger> loggers = new List<ILogger>();
        private static bool threadedProcessingEnabled;
        /// <summary>
        /// Non-null exactly while the loggers list is non-empty: created in AddLogger, and disposed
        /// in RemoveLogger or RemoveAllLoggers.
        /// </summary>
        private static QueuedValuesProcessor<LogEntry> logEntryQueue;

        /// <summary>
        /// Queue callback that forwards the entry to every logger when its domain is enabled,
        /// ignoring logger exceptions in the same way as Log.
        /// </summary>
        private static void ProcessLogEntry(LogEntry logEntry)
        {
            if (LogDomains.IsEnabled(logEntry.DomainId))
            {
                lock (loggers)
                {
                    foreach (ILogger logger in loggers)
                    {
                        try
                        {
                            logger.AddEntry(logEntry);
                        }
                        catch { } // Just ignore any exceptions caused by a logging system
                    }
                }
            }
        }

        public static void AddLogger(ILogger logger)
        {
            if (logger != null)
            {
                lock (loggers)
                {
                    // The first logger creates the queue and applies any threaded mode requested
                    // earlier.
                    if (loggers.Count == 0)
                    {
                        logEntryQueue = new QueuedValuesProcessor<LogEntry>(ProcessLogEntry);
                        if (threadedProcessingEnabled)
                            logEntryQueue.EnableThreadedProcessing(null);
                    }
                    // Duplicates are not checked, so a logger added twice receives every entry
                    // twice.
                    loggers.Add(logger);
                }
            }
        }

        public static bool RemoveLogger(ILogger logger)
        {
            if (logger != null)
            {
                lock (loggers)
                {
                    // List.Remove drops only the first matching instance and returns false when
                    // the logger is not registered.
                    if (loggers.Remove(logger))
                    {
                        if (loggers.Count == 0)
                        {
                            // Disposing the queue when the last logger leaves keeps the invariant
                            // that the queue exists only while loggers do, which Log relies on.
                            logEntryQueue.Dispose();
                            logEntryQueue = null;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public static void RemoveAllLoggers()
        {
            lock (loggers)
            {
                loggers.Clear();
                if (logEntryQueue != null)
                {
                    logEntryQueue.Dispose();
                    logEntryQueue = null;
                }
            }
        }
        #endregion Logger(s) management
    }
}
