/*
 * Reads or writes records of one line each with a string separator; an instance works in one
 * direction only, because the constructor creates either a StreamWriter or a StreamReader, never
 * both. Write escapes every cell with EscapeString before joining, and Read splits the line on the
 * separator before unescaping each piece, so a separator inside a cell survives the round trip.
 * OpenRead and OpenWrite wrap File.Open and return null on any error, and Dispose closes whatever
 * reader, writer and stream are still held.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ZALRIVO.Common.FileFormats.Csv
{
	public class CsvFile : AbstractDisposable
	{
		/// <summary>
		/// The delegate receives the raw line and returns a caller-defined line type, plus the line
		/// text that is to be split into cells.
		/// </summary>
		public delegate TLineType PreProcessLineDelegate<out TLineType>(CsvFile csvFile, string originalLine, out string preProcessedLine);

		private Stream stream;
		private StreamWriter writer;
		private StreamReader reader;

		public string Separator { get; private set; }

		/// <summary>
		/// Uses UTF-8 when no encoding is given.
		/// </summary>
		protected CsvFile(Stream stream, bool write, string separator) : this(stream, write, separator, Encoding.UTF8)
		{
		}

		protected CsvFile(Stream stream, bool write, string separator, Encoding encoding)
		{
			this.stream = stream;
			if (write)
			{
				writer = new StreamWriter(this.stream, encoding);
			}
			else
			{
				reader = new StreamReader(this.stream, encoding);
			}
			Separator = separator;
			// A null or empty separator falls back to ";".
			if (string.IsNullOrEmpty(Separator)) Separator = ";";
		}

		/// <summary>
		/// Line breaks, tabs and the given separator become backslash sequences so each record
		/// stays on one line and each cell in its column; backslashes are doubled, so a literal
		/// backslash followed by n reads back as it was written.
		/// </summary>
		public static string EscapeString(string unescapedString, string separator = null)
		{
			var escapedString = unescapedString.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
			return string.IsNullOrEmpty(separator) ? escapedString : escapedString.Replace(separator, "\\s");
		}

		/// <summary>
		/// Reads the sequences in one pass, so an escaped backslash is never taken as the start of
		/// another sequence.
		/// </summary>
		public static string UnescapeString(string escapedString, string separator = null)
		{
			// Only a backslash followed by one of the five listed letters counts as a sequence;
			// any other backslash pair, such as backslash-x, is left unmatched and kept unchanged.
			return Regex.Replace(escapedString, @"\\([\\nrts])", match =>
			{
				switch (match.Groups[1].Value)
				{
					case "n": return "\n";
					case "r": return "\r";
					case "t": return "\t";
					// Without a separator, the \s sequence stays as its two characters.
					case "s": return string.IsNullOrEmpty(separator) ? match.Value : separator;
					default: return "\\";
				}
			});
		}

		public string[] Read()
		{
			var line = reader.ReadLine();
			// A null return marks the end of the stream, so a caller's read loop can stop on it.
			if (line == null) return null;
			// Splitting comes before unescaping, and that order is what keeps escaped separators
			// safe: with ";" the cells "a;b" and "c" are written as "a\sb;c", which splits into
			// "a\sb" and "c" and unescapes back to "a;b" and "c".
			var rawCells = line.Split(new[] { Separator }, StringSplitOptions.None);
			var cells = new string[rawCells.Length];
			for (int index = 0; index < rawCells.Length; index++)
			{
				cells[index] = UnescapeString(rawCells[index], Separator);
			}
			return cells;
		}

		public TLineType Read<TLineType>(PreProcessLineDelegate<TLineType> preProcessDelegate, TLineType defaultLineType, out string[] cells)
		{
			var line = reader.ReadLine();
			// At the end of the stream, cells is null and the caller's default line type is
			// returned without calling the delegate.
			if (line == null)
			{
				cells = null;
				return defaultLineType;
			}
			// The delegate's output line replaces the raw line, so whatever it strips or rewrites
			// is what gets split.
			var lineType = preProcessDelegate(this, line, out line);
			var rawCells = line.Split(new[] { Separator }, StringSplitOptions.None);
			var unescapedCells = new string[rawCells.Length];
			for (int index = 0; index < rawCells.Length; index++)
			{
				unescapedCells[index] = UnescapeString(rawCells[index], Separator);
			}
			cells = unescapedCells;
			return lineType;
		}

		public void Write(params string[] columns)
		{
			var escapedColumns = new string[columns.Length];
			for (int index = 0; index < columns.Length; index++)
			{
				escapedColumns[index] = EscapeString(columns[index], Separator);
			}
			// Each call writes exactly one record line.
			writer.WriteLine(string.Join(Separator, escapedColumns));
		}

		public static CsvFile OpenRead(string filePath, Encoding encoding, string separator = ";")
		{
			try
			{
				// Any failure to open is swallowed, and the method returns null instead of
				// throwing.
				return new CsvFile(File.Open(filePath, FileMode.Open, FileAccess.Read), false, separator, encoding);
			}
			catch
			{
			}
			return null;
		}

		public static CsvFile OpenWrite(string filePath, Encoding encoding, string separator = ";")
		{
			try
			{
				// FileMode.Create truncates an existing file; on any error the method returns
				// null.
				return new CsvFile(File.Open(filePath, FileMode.Create, FileAccess.Write), true, separator, encoding);
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// The fields are set to null after closing, so a second Dispose does nothing more.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (reader != null)
				{
					reader.Close();
					reader = null;
				}
				if (writer != null)
				{
					writer.Close();
					writer = null;
				}
				if (stream != null)
				{
					stream.Close();
					stream = null;
				}
			}
		}
	}
}
