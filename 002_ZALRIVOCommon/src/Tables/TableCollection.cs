/*
 * Table collection keyed by uint; its key generator is set in the constructor body because the
 * lambda reads Rows through this, which a base-constructor argument cannot do.
 */
using ZALRIVO.Common.Tables.KeyGenerators;
using System;
namespace ZALRIVO.Common.Tables
{
	public class TableCollection : TableCollection<uint>
	{
		public TableCollection(params Type[] columnTypes)
			: base(null, columnTypes)
		{
			KeyGenerator = new AutoIncrementKeyGenerator((uint key) => Rows.ContainsKey(key));
		}
	}
}
