/*
 * Adapts the ILogger interface to a log4net ILog by sending each entry type to the matching
 * log4net format call. Every other overload funnels into the type-and-format overload and passes
 * on only the entry type, message format and parameters.
 */
using System;
using log4net;
using ZALRIVO.Common.Logging;

namespace UpdateManagerView_Forms
{
	public class Log4NetLogger : ILogger
	{
		private readonly ILog logger;
		public Log4NetLogger(ILog logger)
		{
			this.logger = logger;
		}

		public void AddEntry(LoggerEntryType type, string messageFormat, params object[] parameters)
		{
			switch (type)
			{
				case LoggerEntryType.Debug:
					logger.DebugFormat(messageFormat, parameters);
					break;

				case LoggerEntryType.Info:
					logger.InfoFormat(messageFormat, parameters);
					break;

				case LoggerEntryType.Warning:
					logger.WarnFormat(messageFormat, parameters);
					break;

				case LoggerEntryType.Error:
					logger.ErrorFormat(messageFormat, parameters);
					break;

				// The message is formatted here first and then logged at error level behind a
				// TSNBP prefix.
				case LoggerEntryType.Tsnbp:
					logger.ErrorFormat("TSNBP: {0}", string.Format(messageFormat, parameters));
					break;

				// An unknown type logs an error naming that value, then still writes the message
				// at info level.
				default:
					logger.ErrorFormat("Invalid logging type '{0}'", type);
					logger.InfoFormat(messageFormat, parameters);
					break;
			}
		}

		public void AddEntry(LoggerEntryType type, Exception exception, string messageFormat, params object[] parameters)
		{
			AddEntry(type, messageFormat, parameters);
		}

		public void AddEntry(Type callerType, LoggerEntryType type, string messageFormat, params object[] parameters)
		{
			AddEntry(type, messageFormat, parameters);
		}

		public void AddEntry(Type callerType, LoggerEntryType type, Exception exception, string messageFormat, params object[] parameters)
		{
			AddEntry(type, messageFormat, parameters);
		}

		public void AddEntry(LogEntry logEntry)
		{
			AddEntry(logEntry.CallingType, logEntry.Type, logEntry.MessageFormat, logEntry.Parameters);
		}
	}
}
