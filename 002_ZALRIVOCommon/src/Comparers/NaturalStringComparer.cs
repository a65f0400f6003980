/*
 * Orders strings naturally: digit runs are compared as numbers while other characters are compared
 * one at a time, so "item9" sorts before "item10". The ignore-case helper lowercases characters
 * with its stored culture, while the public class compares characters by code value, and the
 * public static fields hand out both kinds. Both treat '_' as a space, measure a digit run by its
 * digits after leading zeros, and fall back to the total lengths when one string runs out.
 */
namespace ZALRIVO.Common.Comparers
{
	using System;
	using System.Collections.Generic;

	#region Helper Class

	/// <summary>
	/// Culture-aware, case-insensitive variant; its loop mirrors NaturalStringComparer.Compare
	/// except for the lowercasing.
	/// </summary>
	class NaturalStringComparerIgnoreCase : IComparer<string>
	{
		public static readonly NaturalStringComparerIgnoreCase InvariantCultureIgnoreCase = new NaturalStringComparerIgnoreCase(System.Globalization.CultureInfo.InvariantCulture);

		private readonly System.Globalization.CultureInfo cultureInfo;

		public NaturalStringComparerIgnoreCase(System.Globalization.CultureInfo cultureInfo)
		{
			this.cultureInfo = cultureInfo;
		}

		#region IComparer<string> Members

		/// <summary>
		/// Compares two <see cref="string"/>.
		/// </summary>
		/// <param name="x">The first <see cref="string"/>.</param>
		/// <param name="y">The second <see cref="string"/>.</param>
		/// <returns>Compare between 2 string with natural code arithmetic.</returns>
		public int Compare(string x, string y)
		{
			// A null string sorts before any non-null one, and two nulls are equal.
			if (x == null)
				return y == null ? 0 : -1;

			if (y == null)
				return 1;

			var lengthX = x.Length;
			var lengthY = y.Length;

			var indexX = 0;
			var indexY = 0;

			// The two indices advance separately because digit runs of different lengths, such as
			// "007" and "7", can still match.
			while ((indexX < lengthX) && (indexY < lengthY))
			{
				var charX = x[indexX];
				var charY = y[indexY];

				if (!System.Char.IsDigit(charX))
				{
					// A non-digit in x meeting a digit in y is compared as characters too, and '_'
					// maps to a space so it orders like one.
					charX = charX != '_' ? System.Char.ToLower(charX, cultureInfo) : ' ';
					charY = charY != '_' ? System.Char.ToLower(charY, cultureInfo) : ' ';

					if (charX == charY)
					{
						++indexX;
						++indexY;
					}
					else if (charX < charY)
						return -1;
					else
						return 1;
				}
				else if (System.Char.IsDigit(charY))
				{
					// Reads each digit run. The counters hold the number of digits after
					// any leading zeros.
					var digitCountX = 0;

					// A run starting with '0' skips every zero, then counts from the first
					// non-zero digit to the end of the run; an all-zero run such as "000" counts 0
					// digits.
					if (charX == '0')
					{
						++indexX;
						if (indexX < lengthX)
						{
							charX = x[indexX];

							while (System.Char.IsDigit(charX))
							{
								if (charX != '0')
								{
									do
									{
										++indexX;
										++digitCountX;

										if (indexX >= lengthX)
											break;

										charX = x[indexX];
									}
									while (System.Char.IsDigit(charX));

									break;
								}
								else
								{
									++indexX;

									if (indexX >= lengthX)
										break;

									charX = x[indexX];
								}
							}
						}
					}
					else
					{
						// A run starting with a non-zero digit counts every digit up to the first
						// non-digit or the end of the string.
						do
						{
							++indexX;
							++digitCountX;

							if (indexX >= lengthX)
								break;

							charX = x[indexX];
						}
						while (System.Char.IsDigit(charX));
					}

					var digitCountY = 0;

					if (charY == '0')
					{
						++indexY;
						if (indexY < lengthY)
						{
							charY = y[indexY];

							while (System.Char.IsDigit(charY))
							{
								if (charY != '0')
								{
									do
									{
										++indexY;
										++digitCountY;

										if (indexY >= lengthY)
											break;

										charY = y[indexY];
									}
									while (System.Char.IsDigit(charY));

									break;
								}
								else
								{
									++indexY;

									if (indexY >= lengthY)
										break;

									charY = y[indexY];
								}
							}
						}
					}
					else
					{
						do
						{
							++indexY;
							++digitCountY;

							if (indexY >= lengthY)
								break;

							charY = y[indexY];
						}
						while (System.Char.IsDigit(charY));
					}

					// More significant digits means a larger number, and the difference itself is
					// returned: "a100" against "a9" gives 3 - 1 = 2.
					var digitCountDiff = digitCountX - digitCountY;
					if (digitCountDiff != 0)
						return digitCountDiff;

					// Runs with equal digit counts compare digit by digit: "12" against "15" gives a
					// negative result. Equal runs continue the scan past the number.
					var valueDiff = string.CompareOrdinal(x, indexX - digitCountX, y, indexY - digitCountY, digitCountX);
					if (valueDiff != 0)
						return valueDiff;
				}
				else
					return charX <= charY ? -1 : 1; // Number X is not followed by number Y, compare charX to charY.
			}

			// When either scan reaches its end with no difference found, the longer string sorts
			// first: "file007" against "file7" matches run for run, Compare(7, 5) is 1 and the
			// negation returns -1.
			return -Comparer<int>.Default.Compare(lengthX, lengthY);
		}

		#endregion
	}

	#endregion

	public class NaturalStringComparer : IComparer<string>
	{
		/// <summary>
		/// Uses no culture: characters outside digit runs compare by their UTF-16 code values, so
		/// "B" sorts before "a".
		/// </summary>
		public static readonly IComparer<string> CurrentCulture = new NaturalStringComparer();
		/// <summary>
		/// Each culture is read once when the type's static fields are set up, so later changes to
		/// the current culture do not reach these instances.
		/// </summary>
		public static readonly IComparer<string> CurrentCultureIgnoreCase = new NaturalStringComparerIgnoreCase(System.Globalization.CultureInfo.CurrentCulture);
		public static readonly IComparer<string> CurrentUiCultureIgnoreCase = new NaturalStringComparerIgnoreCase(System.Globalization.CultureInfo.CurrentUICulture);
		public static readonly IComparer<string> InvariantCultureIgnoreCase = new NaturalStringComparerIgnoreCase(System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>
		/// Private, so CurrentCulture is the only instance of this class.
		/// </summary>
		private NaturalStringComparer()
		{
		}

		#region IComparer<string> Members

		/// <summary>
		/// Compares two <see cref="string"/>.
		/// </summary>
		/// <param name="x">The first <see cref="string"/>.</param>
		/// <param name="y">The second <see cref="string"/>.</param>
		/// <returns>Compare between 2 string with natural code arithmetic.</returns>
		public int Compare(string x, string y)
		{
			if (x == null)
				return y == null ? 0 : -1;

			if (y == null)
				return 1;

			var lengthX = x.Length;
			var lengthY = y.Length;

			var indexX = 0;
			var indexY = 0;

			while ((indexX < lengthX) && (indexY < lengthY))
			{
				var charX = x[indexX];
				var charY = y[indexY];

				if (!char.IsDigit(charX))
				{
					// Only '_' is remapped; letters keep their case.
					charX = charX != '_' ? charX : ' ';
					charY = charY != '_' ? charY : ' ';

					if (charX == charY)
					{
						++indexX;
						++indexY;
					}
					else if (charX < charY)
						return -1;
					else
						return 1;
				}
				else if (char.IsDigit(charY))
				{
					// Same digit-run scan as in the ignore-case comparer: leading zeros are
					// skipped and only the remaining digits are counted.
					var digitCountX = 0;

					if (charX == '0')
					{
						++indexX;
						if (indexX < lengthX)
						{
							charX = x[indexX];

							while (char.IsDigit(charX))
							{
								if (charX != '0')
								{
									do
									{
										++indexX;
										++digitCountX;

										if (indexX >= lengthX)
											break;

										charX = x[indexX];
									}
									while (char.IsDigit(charX));

									break;
								}
								else
								{
									++indexX;

									if (indexX >= lengthX)
										break;

									charX = x[indexX];
								}
							}
						}
					}
					else
					{
						do
						{
							++indexX;
							++digitCountX;

							if (indexX >= lengthX)
								break;

							charX = x[indexX];
						}
						while (char.IsDigit(charX));
					}

					var digitCountY = 0;

					if (charY == '0')
					{
						++indexY;
						if (indexY < lengthY)
						{
							charY = y[indexY];

							while (char.IsDigit(charY))
							{
								if (charY != '0')
								{
									do
									{
										++indexY;
										++digitCountY;

										if (indexY >= lengthY)
											break;

										charY = y[indexY];
									}
									while (char.IsDigit(charY));

									break;
								}
								else
								{
									++indexY;

									if (indexY >= lengthY)
										break;

									charY = y[indexY];
								}
							}
						}
					}
					else
					{
						do
						{
							++indexY;
							++digitCountY;

							if (indexY >= lengthY)
								break;

							charY = y[indexY];
						}
						while (char.IsDigit(charY));
					}

					var digitCountDiff = digitCountX - digitCountY;
					if (digitCountDiff != 0)
						return digitCountDiff;

					// digitCountX equals digitCountY here, so one length serves both spans; for
					// all-zero runs it is 0 and the runs count as equal.
					var valueDiff = string.CompareOrdinal(x, indexX - digitCountX, y, indexY - digitCountY, digitCountX);
					if (valueDiff != 0)
						return valueDiff;
				}
				else
					return charX <= charY ? -1 : 1; // Number X is not followed by number Y, compare charX to charY.
			}

			// Same length tie-break as the ignore-case comparer: "ab" against "abc" gives
			// Compare(2, 3) = -1, negated to 1.
			return -Comparer<int>.Default.Compare(lengthX, lengthY);
		}

		#endregion
	}
}
