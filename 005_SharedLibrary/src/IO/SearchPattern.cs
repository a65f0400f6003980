/*
 * Holds the three search settings, read-only once constructed; SearchPatternException pairs one
 * with the UriInfo passed as current and keeps the underlying exception as its inner exception.
 */
using System;

namespace SharedLibrary.IO
{
	/// <summary>
	/// Pattern that an enumeration of UriInfo was searching with
	/// </summary>
	public class SearchPattern
	{
		public SearchPattern(bool isRegex, bool onName, string pattern)
		{
			IsRegex = isRegex;
			OnName = onName;
			Pattern = pattern;
		}

		public bool IsRegex { get; private set; }
		public bool OnName { get; private set; }
		public string Pattern { get; private set; }
	}

	public class SearchPatternException : Exception
	{
		public SearchPatternException(string message, Exception innerException, UriInfo current, SearchPattern searchPattern) : base(message, innerException)
		{
			Current = current;
			SearchPattern = searchPattern;
		}

		public UriInfo Current { get; private set; }
		public SearchPattern SearchPattern { get; private set; }
	}
}
