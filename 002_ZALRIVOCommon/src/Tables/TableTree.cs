/*
 * Sets up a uint-keyed table tree whose key generator is handed a test for keys already in Nodes.
 */
using System;
using ZALRIVO.Common.Tables.KeyGenerators;

namespace ZALRIVO.Common.Tables
{
  public class TableTree : TableTree<uint>
  {
    public TableTree(params Type[] columnTypes)
      : base(null, columnTypes)
    {
      KeyGenerator = new AutoIncrementKeyGenerator(key => Nodes.ContainsKey(key));
    }
  }
}
