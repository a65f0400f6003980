/*
 * Carries one key and its value as read-only fields for item-related events.
 */
using System;

namespace ZALRIVO.Common.Collections
{
  public class ItemEventArgs<TKey, TValue> : EventArgs
  {
    public readonly TKey Key;
    public readonly TValue Value;

    public ItemEventArgs(TKey key, TValue value)
    {
      this.Key = key;
      this.Value = value;
    }
  }
}
