/*
 * Record of one log event: its type, timestamp, optional exception, and a format string with
 * parameters that are combined only when Message is read.
 */
namespace ZALRIVO.Common.Logging
{
    using System;

    public class LogEntry
    {
        /// <summary>
        /// No constructor sets it, so it stays Guid.Empty, which LogDomains.IsEnabled always
        /// accepts.
        /// </summary>
        public Guid DomainId { get; private set; }
        public Type CallingType { get; set; }
        public LoggerEntryType Type { get; private set; }
        public DateTime DateTime { get; private set; }
        public string MessageFormat { get; private set; }
        public object[] Parameters { get; private set; }
        public string Message
        {
            get
            {
                // Formatted again on every read with the current culture; a format item with no
                // matching parameter throws FormatException here.
                return string.Format(this.MessageFormat, this.Parameters);
            }
        }
        public Exception Exception { get; private set; }

        public LogEntry(LoggerEntryType type, string messageFormat, params object[] parameters) : this(type, DateTime.Now, null, messageFormat, parameters)
        {
        }

        public LogEntry(LoggerEntryType type, Exception exception, string messageFormat, params object[] parameters) : this(type, DateTime.Now, exception, messageFormat, parameters)
        {
        }

        public LogEntry(LoggerEntryType type, DateTime dateTime, Exception exception, string messageFormat, params object[] parameters)
        {
            this.Type = type;
            this.DateTime = dateTime;
            this.MessageFormat = messageFormat;
            this.Parameters = parameters;
            this.Exception = exception;
        }

        /// <summary>
        /// Tsnbp counts as an error alongside Error.
        /// </summary>
        public static bool IsError(LoggerEntryType type) => type == LoggerEntryType.Error || type == LoggerEntryType.Tsnbp;
    }
}
