/*
 * Orders ints ascending, returning only -1, 0 or 1.
 */
namespace ZALRIVO.Common.Comparers
{
	using System.Collections.Generic;

	public class IntComparer : IComparer<int>
	{
		#region IComparer<int> Members

		public int Compare(int x, int y)
		{
			if (x < y)
				return -1;
			else if (x > y)
				return 1;
			else
				return 0;
		}
		#endregion
	}
}
