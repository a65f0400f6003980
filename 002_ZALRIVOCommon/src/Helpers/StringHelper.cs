using System;
using System.Collections.Generic;
using System.Text;

namespace ZALRIVO.Common.Helpers
{
	public static class StringHelper
	{
		public static string AddPrefixIfMissing(string value, string prefix)
		{
			if (value != null)
			{
				// A null prefix throws from StartsWith. An empty prefix always matches, so the
				// value is returned unchanged.
				if (!value.StartsWith(prefix)) return prefix + value;

				return value;
			}

			return null;
		}

		public static string AddSuffixIfMissing(string value, string suffix)
		{
			if (value != null)
			{
				// With an empty suffix EndsWith is true, so nothing is appended.
				if (!value.EndsWith(suffix)) return value + suffix;

				return value;
			}

			return null;
		}

		public static string RemovePrefixIfPresent(string value, string prefix)
		{
			if (value != null)
			{
				// The match is culture-sensitive, because StartsWith(string) uses the current
				// culture. Substring by prefix.Length assumes the matched text has that same
				// length.
				if (value.StartsWith(prefix)) return value.Substring(prefix.Length);

				return value;
			}

			return null;
		}

		public static string RemoveSuffixIfPresent(string value, string suffix)
		{
			if (value != null)
			{
				// Removes exactly suffix.Length characters from the end after a culture-sensitive
				// match.
				if (value.EndsWith(suffix)) return value.Substring(0, value.Length - suffix.Length);

				return value;
			}

			return null;
		}

		#region Path methods

		/// <summary>
		/// Compares two paths in the common "path1/path2/path3..." syntax. The determined common path excludes the last
		/// differing leaf of the paths. If path1 and path2 are different, the individual sub-paths (starting after the last common path)
		/// will be returned.
		/// </summary>
		/// <param name="path1">The first path.</param>
		/// <param name="path2">The second path.</param>
		/// <param name="pathSeparator">The character that separates each path level.</param>
		/// <param name="firstDifferingIndex">The index of the first path-element which differs in both paths.
		/// This is the only out-value that is always not null.</param>
		/// <param name="commonPath">The longest common path (excluding the leaf at which path1 and path2 differ),
		/// without leading separator. Is null if the path-strings are equal or otherwise don't have a common path
		/// (in which case commonPath is an empty string). Is also null if there is no path at all for both strings (null or empty).</param>
		/// <param name="remainingPath1">The differing path from path1 relative to the paths equal in both path-strings,
		/// but without leading separator. Is null if nothing remains from the path string 1 (i.e. the difference is equal to path2).</param>
		/// <param name="remainingPath2">The differing path from path2 relative to the paths equal in both path-strings,
		/// but without leading separator. Is null if nothing remains from the path string 2 (i.e. the difference is equal to path1).</param>
		/// <param name="pathComponentComparer">The equality comparer used to compare two path elements.</param>
		/// <returns>True, if path1 and path2 are not equal (in which case the remaining path output parameters indicate
		/// the path subsets that either differ or are leafs starting from the first differentiating path entry).</returns>
		public static bool GetPathDifference(string path1, string path2, char pathSeparator, out uint firstDifferingIndex, out string commonPath,
			out string[] remainingPath1, out string[] remainingPath2, IEqualityComparer<string> pathComponentComparer = null)
		{
			// note that the "Split" operation removes separators, therefore the separator is not included
			// in the individual path components

			if (pathComponentComparer == null)
			{
				// The default is an exact, case-sensitive comparison of path components.
				pathComponentComparer = StringComparer.Ordinal;
			}

			string[] components1, components2;

			if (String.IsNullOrEmpty(path1))
			{
				components1 = new string[0];
			}
			else
			{
				// Split keeps empty entries. "a//b" gives "a", "", "b", and a leading separator
				// gives an empty first component.
				components1 = path1.Split(new[] { pathSeparator });
			}

			if (String.IsNullOrEmpty(path2))
			{
				components2 = new string[0];
			}
			else
			{
				components2 = path2.Split(new[] { pathSeparator });
			}

			firstDifferingIndex = 0;
			commonPath = null;

			int maxComponentIndex = Math.Max(components1.Length, components2.Length);

			// Both paths are null or empty, which counts as equal with no common path.
			if (maxComponentIndex == 0)
			{
				// there is no path at all
				remainingPath1 = null;
				remainingPath2 = null;
				return false;
			}

			int maxCommonComponentIndex = -1;
			long remainingCount;

			int minComponentIndex = Math.Min(components1.Length, components2.Length);

			// Loop through the first i components of each path and check where the paths diverge and where at the latest.
			// On each iteration, the first i components are tested for equality.
			// The common path will eventually be determined as the path as far as the paths are equal.
			// The remaining path will eventually be determined as the the rest of the path that starts
			// from the path component at which the paths start to diverge.
			// Example:
			// path1: system/vd00/uuid/name
			// path2: system/vd00/uuid/type
			// Beginning after parsing the first component of both paths, the first i=4 components are compared.
			// If the 3rd iteration is reached (i=3), system/vd00/uuid is the common path and the path component at index 3 (=name for 'path1' and type for path2)
			// is the remaining path starting point.
			for (uint i = 0; i < minComponentIndex; i++)
			{
				// The loop stops at the first mismatch. If all shared components match,
				// firstDifferingIndex ends at minComponentIndex.
				if (!pathComponentComparer.Equals(components1[i], components2[i]))
				{
					firstDifferingIndex = i;
					break;
				}
				else
				{
					maxCommonComponentIndex = (int)i;
					firstDifferingIndex = i + 1;
				}
			}

			if (maxCommonComponentIndex >= 0)
			{
				// The paths are equal only when every component matched and the lengths are the
				// same. "a/b" against "a/b/c" still counts as different.
				if (maxCommonComponentIndex == maxComponentIndex - 1)
				{
					// paths are equal, there is no remaining path
					remainingPath1 = null;
					remainingPath2 = null;
					return false;
				}

				// Components are rejoined with the separator, so "a/b/x" against "a/b/y" gives the
				// common path "a/b".
				commonPath = String.Join(pathSeparator.ToString(), components1, 0, maxCommonComponentIndex + 1);
			}

			// With no component in common, commonPath stays null and both whole paths are returned
			// as remainders.
			remainingCount = components1.Length - firstDifferingIndex;

			// A path that is a prefix of the other has nothing left, so its remainder is null
			// rather than an empty array.
			if (remainingCount > 0)
			{
				remainingPath1 = new string[remainingCount];
				Array.Copy(components1, firstDifferingIndex, remainingPath1, 0, remainingCount);
			}
			else
			{
				remainingPath1 = null;
			}

			remainingCount = components2.Length - firstDifferingIndex;

			if (remainingCount > 0)
			{
				remainingPath2 = new string[remainingCount];
				Array.Copy(components2, firstDifferingIndex, remainingPath2, 0, remainingCount);
			}
			else
			{
				remainingPath2 = null;
			}

			return true;
		}

		#endregion Path methods

		#region Character operations

		public static string RemoveControlCharacters(string value)
		{
			// based on http://stackoverflow.com/questions/5129039/remove-special-characters-non-printable-from-string

			if (value != null)
			{
				var stringBuilder = new StringBuilder();

				foreach (char c in value)
				{
					// Char.IsControl drops C0 and C1 control characters, including tabs and line
					// breaks. Other characters, such as format characters, are kept.
					if (!Char.IsControl(c))
					{
						stringBuilder.Append(c);
					}
				}

				return stringBuilder.ToString();
			}

			return null;
		}

		public static string RemoveControlCharacters(string value, bool singleLine)
		{
			// based on http://stackoverflow.com/questions/5129039/remove-special-characters-non-printable-from-string

			if (value != null)
			{
				var stringBuilder = new StringBuilder();

				if (singleLine)
				{
					foreach (char c in value)
					{
						if (!Char.IsControl(c))
						{
							stringBuilder.Append(c);
						}
						else if (c == '\r' || c == '\n')
						{
							// The result is cut at the first line break that follows visible text.
							// Line breaks before any text are skipped, so the first non-empty line
							// is returned.
							if (stringBuilder.Length > 0)
							{
								return stringBuilder.ToString();
							}
						}
					}

					return stringBuilder.ToString();
				}

				foreach (char c in value)
				{
					if (!Char.IsControl(c))
					{
						stringBuilder.Append(c);
					}
				}

				return stringBuilder.ToString();
			}

			return null;
		}

		#endregion
	}
}
