/*
 * Fixes the accumulator's value type to object[], the row arrays used by TableModelHelper, passing
 * both constructor arguments through unchanged.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
	public class TableModelNodeEventAccumulator<TKey> : TableModelNodeEventAccumulator<TKey, object[]>
	{
		public TableModelNodeEventAccumulator(object sender, IEqualityComparer<TKey> nodeKeyEqualityComparer = null)
			: base(sender, nodeKeyEqualityComparer) { }
	}
}
