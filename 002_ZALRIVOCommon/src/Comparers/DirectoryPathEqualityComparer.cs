/*
 * Treats two path strings as equal when they match case-insensitively, either as written or after
 * Path.GetFullPath resolves them, so relative and absolute forms of one directory compare equal.
 */
namespace ZALRIVO.Common.Comparers
{
	using System.Collections.Generic;

	public class DirectoryPathEqualityComparer : IEqualityComparer<string>
	{
		#region Static Fields

		public static readonly DirectoryPathEqualityComparer Instance = new DirectoryPathEqualityComparer();

		#endregion

		#region IEqualityComparer<string> Members

		public bool Equals(string x, string y)
		{
			if (x != null)
			{
				if (y != null)
				{
					if (System.String.Equals(x, y, System.StringComparison.InvariantCultureIgnoreCase))
						return true;

					var px = System.IO.Path.GetFullPath(x);
					var py = System.IO.Path.GetFullPath(y);

					return System.String.Equals(px, py, System.StringComparison.InvariantCultureIgnoreCase);
				}
				else
					return false;
			}
			else
				return y == null;
		}

		public int GetHashCode(string obj)
		{
			// Hashes the resolved full path, matching the second test in Equals so that paths it
			// calls equal land in the same hash bucket.
			if (obj != null)
				return System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(System.IO.Path.GetFullPath(obj));
			else
				return 0;
		}

		#endregion
	}
}
