/*
 * Stores values by node key, together with a map from each parent key to its child keys, so a tree
 * can be rebuilt by walking children from the root. Add records the value and appends the key to
 * its parent's list. Get looks up a value, optionally only if it is of a given subtype. The
 * enumerators list one parent's children in insertion order, or every stored key in no set order.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Collections.StorableTree
{
  public class StorableTree<TKey, TValue>
  {
    private readonly Dictionary<TKey, List<TKey>> groups;
    private readonly Dictionary<TKey, TValue> entries;
    /// <summary>
    /// Root children are kept apart because a null parent key cannot be a Dictionary key; Add and
    /// EnumerateNodeKeys both send a null parent here.
    /// </summary>
    private readonly List<TKey> rootGroup = new List<TKey>();

    public StorableTree()
      : this(null)
    {
    }

    public StorableTree(IEqualityComparer<TKey> nodeKeyEqualityComparer)
    {
      var equalityComparer = nodeKeyEqualityComparer ?? EqualityComparer<TKey>.Default;

      groups = new Dictionary<TKey, List<TKey>>(equalityComparer);
      entries = new Dictionary<TKey, TValue>(equalityComparer);
    }

    public void Add(TKey parentNodeKey, TKey nodeKey, TValue entry)
    {
      // The entry is stored first, so a duplicate node key throws before any child list is
      // changed.
      entries.Add(nodeKey, entry);

      List<TKey> groupList;
      if (parentNodeKey == null) {
        rootGroup.Add(nodeKey);
      } else if (groups.TryGetValue(parentNodeKey, out groupList)) {
        groupList.Add(nodeKey);
      } else {
        // The parent need not be stored as a node yet; its child list is created when its first
        // child is added.
        groupList = new List<TKey> { nodeKey };
        groups.Add(parentNodeKey, groupList);
      }
    }

    public bool Get(TKey nodeKey, out TValue entry)
    {
      return entries.TryGetValue(nodeKey, out entry);
    }

    public bool Get<TResult>(TKey nodeKey, out TResult entry) where TResult : class, TValue
    {
      TValue value;
      // A stored value of another type gives false and a null entry, the same as a missing key.
      if (entries.TryGetValue(nodeKey, out value) && value is TResult) {
        entry = (TResult)value;
        return true;
      }
      entry = null;
      return false;
    }

    public IEnumerable<TKey> EnumerateNodeKeys(TKey parentNodeKey)
    {
      List<TKey> entryKeys;
      // A parent with no recorded children yields an empty sequence rather than throwing.
      if (parentNodeKey == null) entryKeys = rootGroup;
      else if (!groups.TryGetValue(parentNodeKey, out entryKeys)) yield break;

      foreach (var entryKey in entryKeys) {
        yield return entryKey;
      }
    }

    public IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
    {
      foreach (var entryKey in entries.Keys) {
        yield return entryKey;
      }
    }
  }
}
