/*
 * Creates and compares node keys, supplying a null key, fresh keys, and keys derived from node
 * values.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  public interface ITableModelKeyGenerator<TKey> : IEqualityComparer<TKey>
  {
    TKey NullKey { get; }

    TKey GetNextKey();
    TKey GetKey(object[] nodeValues);
  }
}
