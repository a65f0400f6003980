/*
 * Keyed table collection that raises events when rows are reordered or their keys change, and
 * enumerates keys forward or in reverse.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  public interface ITableCollection<TKey> : ITableModel<TKey>, ITableCollection
  {
    event EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> RowsReordered;
    event EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> RowKeysChanged;

    IEnumerable<TKey> EnumerateKeys(bool reverse);
  }
}
