/*
 * Compares file path strings as invariant-culture, case-insensitive text only, with no path
 * resolution, so relative and absolute forms of one file differ; two nulls are equal and null
 * hashes to 0.
 */
namespace ZALRIVO.Common.Comparers
{
	using System;
	using System.Collections.Generic;

	public class FilePathEqualityComparer : IEqualityComparer<string>
	{
		#region Static Fields

		public static readonly FilePathEqualityComparer Instance = new FilePathEqualityComparer();

		#endregion

		#region IEqualityComparer<string> Members

		public bool Equals(string x, string y)
		{
			return String.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
		}

		public int GetHashCode(string obj)
		{
			if (obj != null)
				return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
			else
				return 0;
		}

		#endregion
	}
}
