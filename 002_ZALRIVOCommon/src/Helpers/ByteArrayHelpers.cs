/*
 * Converts byte arrays to and from lowercase hex text, compares and hashes them, and combines them
 * by concatenation or bitwise AND, OR and XOR. Hex output looks up each nibble in the shared
 * hexCharacters table, while hex input is parsed by arithmetic on the characters. The three
 * bitwise methods share one rule: both arrays must be non-null and of equal length, or they throw.
 * The other methods instead map null input to a null or true result.
 */
using System;
using System.Linq;
using System.Text;

namespace ZALRIVO.Common.Helpers
{
	public static class ByteArrayHelpers
	{
		public static bool IsNullOrEmpty(byte[] byteArray)
		{
			if (byteArray != null && byteArray.Length != 0)
			{
				return false;
			}

			return true;
		}

		public static bool Equals(byte[] byteArray1, byte[] byteArray2)
		{
			// Reference equality covers both the both-null and the same-instance case in one step;
			// past it, a single null array means unequal.
			if (byteArray1 != byteArray2)
			{
				// compare elements if both are not null
				if (byteArray1 != null && byteArray2 != null)
				{
					// lengths must be equal
					int byteCount = byteArray1.Length;

					if (byteCount == byteArray2.Length)
					{
						for (int i = 0; i < byteCount; i++)
						{
							if (byteArray1[i] != byteArray2[i])
							{
								return false;
							}
						}

						return true;
					}
				}

				return false;
			}

			return true;
		}

		#region Hex-string conversion

		public static string ToHexString(byte[] bytes)
		{
			if (bytes != null)
			{
				// Each byte yields exactly two characters, so the builder capacity is preset to
				// twice the byte count.
				var stringBuilder = new StringBuilder(bytes.Length * 2);

				foreach (byte b in bytes)
				{
					// append upper nibble

					stringBuilder.Append(hexCharacters[b >> 4]);

					// append lower nibble

					stringBuilder.Append(hexCharacters[b & 0x0F]);
				}

				return stringBuilder.ToString();
			}
			else
			{
				return null;
			}
		}

		public static byte[] FromHexString(string hexString)
		{
			if (hexString != null)
			{
				// An odd-length input gets a leading zero, so "abc" becomes "0abc" and parses to
				// the two bytes 0x0a and 0xbc. Lowercasing lets 'A' to 'F' pass the 'a' to 'f'
				// checks below.
				if (hexString.Length % 2 == 1)
				{
					hexString = "0" + hexString.ToLowerInvariant();
				}
				else
				{
					hexString = hexString.ToLowerInvariant();
				}

				byte[] convertedBytes = new byte[hexString.Length >> 1];

				int targetByteIndex = 0;

				for (int sourceByteIndex = 0; sourceByteIndex < hexString.Length; sourceByteIndex++)
				{
					byte upperNibble;

					// convert upper nibble
					{
						char c = hexString[sourceByteIndex];

						if (c >= '0' && c <= '9')
						{
							upperNibble = (byte)((c - '0') << 4);
						}
						else if (c >= 'a' && c <= 'f')
						{
							upperNibble = (byte)(((c - 'a') + 10) << 4);
						}
						else
						{
							throw new ArgumentException("hexString contains invalid characters");
						}
					}

					// Each pass consumes two characters, this extra increment plus the loop step;
					// the even length after padding keeps this second index in range.
					sourceByteIndex++;

					// convert lower nibble
					{
						char c = hexString[sourceByteIndex];

						if (c >= '0' && c <= '9')
						{
							// The lower nibble is ORed into the same accumulator, so "3f" gives
							// 0x30 | 0x0f = 0x3f.
							upperNibble |= (byte)(c - '0');
						}
						else if (c >= 'a' && c <= 'f')
						{
							upperNibble |= (byte)((c - 'a') + 10);
						}
						else
						{
							throw new ArgumentException("hexString contains invalid characters");
						}
					}

					// set converted byte
					convertedBytes[targetByteIndex] = upperNibble;
					targetByteIndex++;
				}

				return convertedBytes;
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region Manipulation methods

		public static byte[] CombineArrays(params byte[][] arrays)
		{
			if (arrays != null)
			{
				// The flag records whether any non-null array was seen, not whether any bytes
				// were. So if only empty arrays are non-null the result is an empty array, whereas
				// all-null input returns null.
				bool lengthIsLargerZero = false;
				UInt32 combinedLength = 0;

				foreach (var byteArray in arrays)
				{
					if (byteArray != null)
					{
						combinedLength += (uint)byteArray.Length;
						lengthIsLargerZero = true;
					}
				}

				if (lengthIsLargerZero)
				{
					byte[] result = new byte[combinedLength];
					UInt32 destIndex = 0;

					foreach (byte[] byteArray in arrays)
					{
						if (byteArray != null)
						{
							// destIndex advances by each copied length, which concatenates the
							// non-null arrays in argument order and skips the nulls.
							Array.Copy(byteArray, 0, result, destIndex, byteArray.LongLength);
							destIndex += (uint)byteArray.Length;
						}
					}

					return result;
				}
			}

			return null;
		}

		public static byte[] And(byte[] byteArray1, byte[] byteArray2)
		{
			if (byteArray1 != null)
			{
				if (byteArray2 != null)
				{
					int length = byteArray1.Length;

					// Equal lengths are required because bytes are paired index by index; 0x0f
					// with 0xf0 gives 0x00 for And and 0xff for Or and Xor.
					if (length == byteArray2.Length)
					{
						var resultArray = new byte[length];

						for (int i = 0; i < length; i++)
						{
							resultArray[i] = (byte)(byteArray1[i] & byteArray2[i]);
						}

						return resultArray;
					}
					else
					{
						throw new ArgumentException("byte array lengths must be equal");
					}
				}
				else
				{
					throw new ArgumentNullException("byteArray2");
				}
			}
			else
			{
				throw new ArgumentNullException("byteArray1");
			}
		}

		public static byte[] Or(byte[] byteArray1, byte[] byteArray2)
		{
			if (byteArray1 != null)
			{
				if (byteArray2 != null)
				{
					int length = byteArray1.Length;

					if (length == byteArray2.Length)
					{
						var resultArray = new byte[length];

						for (int i = 0; i < length; i++)
						{
							resultArray[i] = (byte)(byteArray1[i] | byteArray2[i]);
						}

						return resultArray;
					}
					else
					{
						throw new ArgumentException("byte array lengths must be equal");
					}
				}
				else
				{
					throw new ArgumentNullException("byteArray2");
				}
			}
			else
			{
				throw new ArgumentNullException("byteArray1");
			}
		}

		public static byte[] Xor(byte[] byteArray1, byte[] byteArray2)
		{
			if (byteArray1 != null)
			{
				if (byteArray2 != null)
				{
					int length = byteArray1.Length;

					if (length == byteArray2.Length)
					{
						var resultArray = new byte[length];

						for (int i = 0; i < length; i++)
						{
							resultArray[i] = (byte)(byteArray1[i] ^ byteArray2[i]);
						}

						return resultArray;
					}
					else
					{
						throw new ArgumentException("byte array lengths must be equal");
					}
				}
				else
				{
					throw new ArgumentNullException("byteArray2");
				}
			}
			else
			{
				throw new ArgumentNullException("byteArray1");
			}
		}

		#endregion Manipulation methods

		#region GetHashCode

		public static int GetHashCode(byte[] array)
		{
			// good hash function taken from http://stackoverflow.com/questions/263400/what-is-the-best-algorithm-for-an-overridden-system-object-gethashcode

			int hash = Constants.HashCodeSeed;

			foreach (byte value in array)
			{
				// Bytes are folded in sequence as hash * factor + byte, so the same bytes in a
				// different order usually hash differently.
				hash = (hash * Constants.HashCodeFactor) + value;
			}

			return hash;
		}

		#endregion

		#region Variables

		/// <summary>
		/// Index i holds the lowercase hex digit for value i, which ToHexString relies on for both
		/// nibble lookups.
		/// </summary>
		private static char[] hexCharacters = new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

		#endregion
	}
}
