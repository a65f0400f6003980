/*
 * Keyed table model that can set a cell by node key and column, and remove nodes one at a time or
 * in bulk.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  public interface IMutableTableModel<TKey> : ITableModel<TKey>, IMutableTableModel
  {
    void SetValue(TKey nodeKey, uint columnIndex, object value);

    void RemoveNode(TKey nodeKey);
    void RemoveNodes(IEnumerable<TKey> nodeKeys);
  }
}
