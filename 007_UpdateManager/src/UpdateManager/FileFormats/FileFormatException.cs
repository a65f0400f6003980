/*
 * Defines an exception whose message is composite-formatted from arguments.
 */
using System;

namespace UpdateManager.FileFormats
{
	public class FileFormatException : Exception
	{
		/// <summary>
		/// Mismatched placeholders make string.Format throw FormatException instead.
		/// </summary>
		public FileFormatException(string message, params object[] args)
			: base(string.Format(message, args)) { }
	}
}
