/*
 * Scales byte counts between binary units, each step a factor of 1024, and formats a count in the
 * largest unit it reaches. ToDisplayString calls ToDisplaySize, then prints whole bytes or two
 * decimals.
 */
using System;

namespace ZALRIVO.Common.Helpers
{
	/// <summary>
	/// Helps with data volume calculations.
	/// </summary>
	public static class ByteSize
	{
		#region Enums

		public enum Unit
		{
			Bytes,
			KB,
			MB,
			GB,
			TB,
			PB,
			EB,
			ZB,
			YB
		};

		#endregion

		#region Functions

		public static float ToDisplaySize(long sizeInBytes, out Unit destinationUnit)
		{
			float fileSize = sizeInBytes;
			destinationUnit = Unit.Bytes;

			// The strict comparison keeps exactly 1024 in Bytes, while 1536 divides once to 1.5
			// KB.
			while (fileSize > 1024)
			{
				fileSize *= (1f/1024);
				destinationUnit++;
			}

			return fileSize;
		}

		public static float ConvertSize(long size, ByteSize.Unit sourceUnit, ByteSize.Unit destinationUnit)
		{
			float fileSize = size;
			float sizeConv;
			int addDelta;

			if (sourceUnit < destinationUnit)
			{
				sizeConv = 1f/1024;
				addDelta = 1;
			}
			else
			{
				sizeConv = 1024;
				addDelta = -1;
			}

			// Delta counts unit steps, so MB to KB is one step multiplying by 1024.
			uint delta = (uint)Math.Abs(destinationUnit - sourceUnit);

			ByteSize.Unit unit = sourceUnit;

			for (int i = 0; i < delta; i++)
			{
				fileSize *= sizeConv;
				unit += addDelta;
			}

			return fileSize;
		}

		public static string ToDisplayString(long fileSize)
		{
			ByteSize.Unit unit;
			float size = ByteSize.ToDisplaySize(fileSize, out unit);

			if (unit == Unit.Bytes)
			{
				return String.Format("{0} {1}", (int)Math.Floor(size), unit);
			}
			else
			{
				return String.Format("{0:0.00} {1}", size, unit);
			}
		}

		#endregion
	}
}
