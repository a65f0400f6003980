/*
 * Extension methods for writing level-specific entries straight to any ILogger. Each method builds
 * a LogEntry and passes it to that logger's AddEntry. Unlike the static Logger methods, these
 * apply no domain check and no debugger test for Debug entries.
 */
namespace ZALRIVO.Common.Logging
{
    using System;

    public static class LoggerHelper
    {
        public static void AddEntry(this ILogger logger, LoggerEntryType type, string messageFormat, params object[] parameters)
        {
            // Extension methods can be called on a null reference, so a null logger makes every
            // helper here a no-op with no exception.
            if (logger != null)
                logger.AddEntry(new LogEntry(type, messageFormat, parameters));
        }
        public static void AddEntry(this ILogger logger, LoggerEntryType type, Exception exception, string messageFormat, params object[] parameters)
        {
            if (logger != null)
                logger.AddEntry(new LogEntry(type, exception, messageFormat, parameters));
        }
        /// <summary>
        /// The overloads taking callerType store it in CallingType through an object initializer;
        /// it is the only property of LogEntry with a public setter.
        /// </summary>
        public static void AddEntry(this ILogger logger, Type callerType, LoggerEntryType type, string messageFormat, params object[] parameters)
        {
            if (logger != null)
                logger.AddEntry(new LogEntry(type, messageFormat, parameters) { CallingType = callerType });
        }
        public static void AddEntry(this ILogger logger, Type callerType, LoggerEntryType type, Exception exception, string messageFormat, params object[] parameters)
        {
            if (logger != null)
                logger.AddEntry(new LogEntry(type, exception, messageFormat, parameters) { CallingType = callerType });
        }

        public static void Debug(this ILogger logger, string messageFormat, params object[] parameters)
        {
            AddEntry(logger, LoggerEntryType.Debug, messageFormat, parameters);
        }
        public static void Info(this ILogger logger, string messageFormat, params object[] parameters)
        {
            AddEntry(logger, LoggerEntryType.Info, messageFormat, parameters);
        }
        public static void Warning(this ILogger logger, string messageFormat, params object[] parameters)
        {
            AddEntry(logger, LoggerEntryType.Warning, messageFormat, parameters);
        }
        public static void Error(this ILogger logger, string messageFormat, params object[] parameters)
        {
            AddEntry(logger, LoggerEntryType.Error, messageFormat, parameters);
        }
        public static void Error(this ILogger logger, Exception exception, string messageFormat, params object[] parameters)
        {
            AddEntry(logger, LoggerEntryType.Error, exception, messageFormat, parameters);
        }
        public static void ProgrammingError(this ILogger logger, string messageFormat, params object[] parameters)
        {
            // Recorded as a Warning entry.
            AddEntry(logger, LoggerEntryType.Warning, messageFormat, parameters);
        }
        public static void Tsnbp(this ILogger logger, string messageFormat, params object[] parameters)
        {
            // Tsnbp entries count as errors for LogEntry.IsError.
            AddEntry(logger, LoggerEntryType.Tsnbp, messageFormat, parameters);
        }
    }
}
