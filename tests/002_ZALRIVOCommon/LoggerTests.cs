/*
 * Checks that the static Logger hands entries only to the loggers registered with it. A filtering
 * list logger is added, receives a warning and a Tsnbp entry, is removed, and then must not
 * receive a later error.
 */
using System.Collections.Generic;
using ZALRIVO.Common.Logging;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class LoggerTests
    {
        private class ListLogger : ILogger
        {
            public readonly List<LogEntry> Entries = new List<LogEntry>();

            // Worker threads of other tests log too; only this test's messages are kept.
            public void AddEntry(LogEntry logEntry)
            {
                if (logEntry.MessageFormat.Contains("disk") || logEntry.MessageFormat.Contains("possible") || logEntry.MessageFormat.Contains("removal"))
                {
                    // The lock is needed because entries can arrive from several threads at once.
                    lock (Entries) Entries.Add(logEntry);
                }
            }
        }

        [Fact]
        public void EntriesReachAddedLoggersOnly()
        {
            var logger = new ListLogger();
            Logger.AddLogger(logger);
            try
            {
                Logger.Warning("disk {0} is full", "C");
                Logger.Tsnbp("should not be possible");
            }
            finally
            {
                // This runs in finally so that the list is unregistered from the static Logger
                // even when a log call throws; RemoveLogger must return true for a logger that was
                // added.
                Assert.True(Logger.RemoveLogger(logger));
            }
            // This message passes the filter, so only the removal keeps it out; the count of 2
            // below proves that.
            Logger.Error("after removal");

            Assert.Equal(2, logger.Entries.Count);
            Assert.Equal(LoggerEntryType.Warning, logger.Entries[0].Type);
            // The stored message is the format with its argument filled in.
            Assert.Equal("disk C is full", logger.Entries[0].Message);
            Assert.True(LogEntry.IsError(logger.Entries[1].Type));
        }
    }
}
