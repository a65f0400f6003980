/*
 * Carries old-to-new node key pairs for a key-change event, copying the tuples into a map and
 * handing them back as new tuples.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  public class TableModelNodeKeysChangedEventArgs<TKey> : EventArgs
  {
    private readonly Dictionary<TKey, TKey> oldAndNewNodeKeys;


    public TableModelNodeKeysChangedEventArgs(IEnumerable<Tuple<TKey, TKey>> oldAndNewRowKeys)
    {
      this.oldAndNewNodeKeys = new Dictionary<TKey, TKey>();
      foreach (var t in oldAndNewRowKeys)
      {
        // Add throws on a repeated or null old key, so each old key may appear only once.
        this.oldAndNewNodeKeys.Add(t.Item1, t.Item2);
      }
    }


    public IEnumerable<Tuple<TKey, TKey>> EnumerateOldAndNewNodeKeys()
    {
      foreach (var p in oldAndNewNodeKeys)
      {
        yield return new Tuple<TKey, TKey>(p.Key, p.Value);
      }
    }

  }
}
