/*
 * Parses a delimited text file line by line into an ICsvDataModelBuilder, wrapped in one progress
 * step, and logs failures instead of throwing them. Each line is trimmed and blank lines are
 * skipped. Lines that start with the comment prefix go to AddComment, and the rest are split by
 * the overridable SplitDataLine and go to AddData. Line indexes count every physical line from
 * zero, blank and comment lines included, so they match line positions in the file.
 */
using System;
using System.IO;
using System.Text;

using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.FileFormats.Csv
{
	public class CsvFileFormat
	{
		public const uint BUFFER_SIZE = 1024;

		protected readonly char Separator;
		protected readonly char[] Separators;
		protected readonly char CommentPrefix;

		public CsvFileFormat(char separator, char commentPrefix)
		{
			Separator = separator;
			Separators = new char[] { separator };
			CommentPrefix = commentPrefix;
		}

		/// <summary>
		/// The base version splits on every separator character with no quote handling; subclasses
		/// can override it for other line syntax.
		/// </summary>
		protected virtual string[] SplitDataLine(IContext context, uint lineIndex, string line)
		{
			return line.Split(Separators);
		}

		/// <summary>
		/// Whitespace that is itself the separator is kept. Example: with a tab separator, "\ta\t"
		/// keeps both tabs and splits into "", "a" and "", so empty edge cells are not lost.
		/// </summary>
		private string TrimLine(string line)
		{
			int start = 0, end = line.Length;
			while (start < end && char.IsWhiteSpace(line[start]) && line[start] != Separator) start++;
			while (end > start && char.IsWhiteSpace(line[end - 1]) && line[end - 1] != Separator) end--;
			return line.Substring(start, end - start);
		}

		public bool Load(IContext context, string filePath, ICsvDataModelBuilder builder, System.Text.Encoding encoding = null)
		{
			// A missing file returns false before any progress step is started.
			if (!File.Exists(filePath)) return false;
			bool result = false;
			uint progressIndex = ProgressMonitorHelper.Begin(context.Progress, "Read CSV file");
			try
			{
				var fileStream = File.OpenRead(filePath);
				long fileStreamLength = -1;
				bool canSeek = fileStream.CanSeek;
				// Total work is set only for seekable streams, taking the byte length cast to
				// uint.
				if (canSeek)
				{
					fileStreamLength = fileStream.Length;
					context.Progress.SetTotalWork(progressIndex, (uint)fileStream.Length);
				}
				// A null encoding means UTF-8; disposing the reader also closes the file stream.
				using (var reader = new StreamReader(fileStream, encoding??System.Text.Encoding.UTF8))
				{
					if (canSeek)
					{
						context.Progress.Update(progressIndex, (uint)fileStream.Position, (uint)fileStreamLength);
					}
					uint lineIndex = 0;
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						line = TrimLine(line);
						if (line.Length > 0)
						{
							if (line[0] == CommentPrefix)
							{
								builder.AddComment(context, lineIndex, line);
								// The comment branch increments the index itself, because continue
								// skips the shared increment below.
								lineIndex++;
								continue;
							}
							var cells = SplitDataLine(context, lineIndex, line);
							builder.AddData(context, lineIndex, cells);
						}
						lineIndex++;
					}
				}
				result = true;
			}
			catch (Exception ex)
			{
				// Any exception is logged and leaves result false; the finally block always ends
				// the progress step with that result.
				LoggerHelper.Error(context.Log, ex, "CSV file loading failed");
			}
			finally
			{
				context.Progress.End(progressIndex, result);
			}
			return result;
		}
	}
}
