/*
 * Converts numbers between forms: Convert writes an unsigned integer as text in a chosen base from
 * the shared digit table, whose length AvailableDigitCount gives as the largest base, and
 * TryConvertToDouble turns a boxed number or numeric string into a double without throwing.
 */
using System;

namespace ZALRIVO.Common.Helpers {
	public static class ConversionHelper {
		private static readonly char[] digits = new[] {
			'0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
			'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'
		};

		public static readonly uint AvailableDigitCount = (uint)digits.Length;

		public static string Convert(uint value, uint resultBase){
			if (resultBase > digits.Length){
				throw new ArgumentException(string.Format("resultBase must be < {0}",digits.Length),"resultBase");
			}

			// Digits fill from the end of a 32-slot buffer, enough for any uint in base 2; 255 in
			// base 16 puts 'F' at 31, then 'F' at 30, giving "FF", and 0 gives an empty string.
			var returnChars = new char[32];
			int length = 32;
			for (; value > 0; value /= resultBase) {
				if (--length < 0) {
					throw new IndexOutOfRangeException();
				}
				var digitIndex = value % resultBase;
				returnChars[length] = digits[digitIndex];
			}
			return new string(returnChars, length, returnChars.Length - length);
		}

		public static bool TryConvertToDouble(object value, out double doubleValue) {
			if (value != null) {
				// Each boxed type is unboxed as its exact type before widening, because unboxing a
				// boxed int straight to double throws.
				if (value is double) {
					doubleValue = (double)value;
					return true;
				} else if (value is float) {
					doubleValue = (float)value;
					return true;
				} else if (value is long) {
					doubleValue = (long)value;
					return true;
				} else if (value is ulong) {
					doubleValue = (ulong)value;
					return true;
				} else if (value is int) {
					doubleValue = (int)value;
					return true;
				} else if (value is uint) {
					doubleValue = (uint)value;
					return true;
				} else if (value is short) {
					doubleValue = (short)value;
					return true;
				} else if (value is ushort) {
					doubleValue = (ushort)value;
					return true;
				} else if (value is byte) {
					doubleValue = (byte)value;
					return true;
				}
				var stringValue = (value as string);
				if ((stringValue != null) && double.TryParse(stringValue, out doubleValue)) {
					return true;
				}
				// Other types such as decimal, and strings that TryParse rejects, go through
				// ChangeType; any exception there ends in false with 0.
				try {
					doubleValue = (double)System.Convert.ChangeType(value, typeof(double));
					return true;
				} catch {
					// Value cannot converted
				}
			}
			doubleValue = 0;
			return false;
		}
	}
}
