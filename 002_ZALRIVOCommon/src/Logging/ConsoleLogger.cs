/*
 * Writes each log entry to the console as its upper-cased type and message, appending the attached
 * exception's message when there is one.
 */
namespace ZALRIVO.Common.Logging
{
    using System;

    /// <summary>
    /// Outputs log entries to the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        private static ConsoleLogger instance;
        
        /// <summary>
        /// Shared instance of this logger.
        /// </summary>
        public static ConsoleLogger Instance
        {
            // Created on first read, then reused.
            get { return instance ?? (instance = new ConsoleLogger()); }
        }

        public void AddEntry(LogEntry logEntry)
        {
            if (logEntry.Exception != null)
            {
                // Only the exception's Message is printed, with no stack trace or inner
                // exceptions.
                Console.WriteLine("{0}: {1}. Exception: {2}", logEntry.Type.ToString().ToUpper(), logEntry.Message, logEntry.Exception.Message);
            }
            else
            {
                Console.WriteLine("{0}: {1}", logEntry.Type.ToString().ToUpper(), logEntry.Message);
            }
        }
    }
}
