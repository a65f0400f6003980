#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZALRIVO.Common.Collections;

#endregion

namespace ZALRIVO.Common.Tables
{
  /// <summary>
  /// A table tree aggregating multiple TableTrees into one.
  /// The combiner references and keeps back references to the underlying trees.
  /// Modifications to the underlying trees will cause corresponding events
  /// and can therefore be watched.
  /// </summary>
  public class TableTreeCombiner<TKey> : AbstractTableTree<TKey>
  {
    #region Fields

    #region readWriteLock

    // ReSharper disable FieldCanBeMadeReadOnly.Local
    // This lock is used for internal structures based on inner tables.
    // Write access to the internal structure has to be locked before update.
    // Read or write on underlying trees are not secured through this lock as well
    // as the update of underlying trees has to be locked correspondingly.
    private ReaderWriterLockSlim readWriteLock
      = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    // ReSharper restore FieldCanBeMadeReadOnly.Local

    #endregion

    #region Columns

    // Aggregated column descriptor
    private readonly TableModelColumnDescriptor columns;

    // Accessor
    public override TableModelColumnDescriptor Columns
    {
      get { return columns; }
    }

    #endregion

    #region containedTrees

    // Contained tree list, protected by the readWriteLock
    private readonly HashSet<ITableTree<TKey>> containedTrees 
      = new HashSet<ITableTree<TKey>>();

    #endregion

    #region Nodes

    // Nodes container
    protected readonly IDictionary<TKey, Node> Nodes;

    #endregion

    #endregion

    #region ctor

    /// <summary>
    /// .ctor
    /// </summary>
    /// <param name="keyGenerator">Key generator for aggregated tree</param>
    /// <param name="columnTypes">Column types (Intersection of types in contained nodes)</param>
    public TableTreeCombiner(
      ITableModelKeyGenerator<TKey> keyGenerator, params Type[] columnTypes)
      : base(keyGenerator)
    {
      columns = new TableModelColumnDescriptor(columnTypes);
      Nodes = DictionaryWithNullableKey<TKey, Node>.CreateInstance();
      // The root entry under the null key is the parent of every top-level node from the contained
      // trees and always exists.
      TKey nullKey = keyGenerator.NullKey;
      Nodes.Add(nullKey, new Node(nullKey));
    }

    #endregion

    #region Dispose

    /// <summary>
    /// Detaches from all trees without raising removal events, so listeners see no remove
    /// notifications during disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Runs before the lock is disposed because RemoveTrees needs readWriteLock; it only reads
      // containedTrees inside its loop and removes them afterwards.
      RemoveTrees(containedTrees, false);
      base.Dispose(disposing);
      // The lock is nulled after disposal, so any later call that uses readWriteLock throws
      // NullReferenceException.
      if (disposing && readWriteLock != null)
      {
        readWriteLock.Dispose();
        readWriteLock = null;
      }
    }

    #endregion

    #region Manage table trees

    /// <summary>
    /// Adds a table tree.
    /// The combiner will listen for changes in the underlying tree
    /// and add children and parents of its root into its own tree.
    /// </summary>
    /// <param name="tree">Added table tree</param>
    public void AddTree(ITableTree<TKey> tree)
    {
      try
      {
        // An upgradeable read lock lets only one writer path run at a time while readers continue;
        // the write lock is taken only for the set mutation itself.
        readWriteLock.EnterUpgradeableReadLock();
        try
        {
          readWriteLock.EnterWriteLock();
          containedTrees.Add(tree);
        }
        finally
        {
          readWriteLock.ExitWriteLock();
        }

        // Events are hooked before the initial snapshot is merged, and both happen under the
        // upgradeable lock, so no other AddTree or RemoveTrees can interleave with this tree's
        // registration.
        TableTreeHelper.RegisterTableTreeEvents<TKey>(tree,
          OnContainedTreeNodesAdded,
          OnContainedTreeNodesModified,
          OnContainedTreeNodesWillBeRemoved,
          OnContainedTreeNodesRemoved, null, null, null, null, null);

        tree.WillBeDisposed += ContainedTreeOnWillBeDisposed;

        // Keys are enumerated root to leaves so every parent is already in Nodes when its children
        // are linked; the reverse order would make GetNode throw for the parent.
        OnContainedTreeNodesAdded(tree, new TableModelNodeEventArgs<TKey>(
          TableTreeHelper.EnumerateSubNodeKeysRecursiveRootToLeaves(
            tree, tree.NullKey)));
      }
      finally
      {
        readWriteLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// Removes multiple table trees.
    /// </summary>
    /// <param name="trees">Removed table trees</param>
    /// <param name="emitEvents">Whether removal events are raised</param>
    protected void RemoveTrees(IEnumerable<ITableTree<TKey>> trees, bool emitEvents)
    {
      try
      {
        readWriteLock.EnterUpgradeableReadLock();
        Dictionary<ITableTree<TKey>, ICollection<TKey>> setRemovedKeys = null;
        Dictionary<ITableTree<TKey>, ICollection<object[]>> setRemovedValues = null;
        if (emitEvents)
        {
          setRemovedKeys = new Dictionary<ITableTree<TKey>, ICollection<TKey>>();
          setRemovedValues = new Dictionary<ITableTree<TKey>, ICollection<object[]>>();
        }
        // The set filters out duplicates in the input, so each tree's nodes are captured and
        // announced only once.
        var setTreesToBeRemoved = new HashSet<ITableTree<TKey>>();
        foreach (ITableTree<TKey> tree in trees)
        {
          if (containedTrees.Contains(tree))
          {
            if (setTreesToBeRemoved.Add(tree))
            {
              var nodeKeys = new List<TKey>();
              var nodeValues = new List<object[]>();
              if (emitEvents)
              {
                // Nodes are snapshotted before unhooking, so the removed event can still carry the
                // keys and values after the tree is gone.
                foreach (KeyValuePair<TKey, object[]> kvpNode in
                  tree.EnumerateAllNodesUnordered())
                {
                  nodeKeys.Add(kvpNode.Key);
                  nodeValues.Add(kvpNode.Value);
                }
                setRemovedKeys.Add(tree, nodeKeys);
                setRemovedValues.Add(tree, nodeValues);
                OnContainedTreeNodesWillBeRemoved(tree,
                  new TableModelNodeEventArgs<TKey>(nodeKeys));
              }
            }
            // Unhooking happens for every contained tree, including duplicates in the input;
            // removing a handler that is not attached does nothing.
            tree.WillBeDisposed -= ContainedTreeOnWillBeDisposed;
            TableTreeHelper.UnregisterTableTreeEvents<TKey>(tree,
              OnContainedTreeNodesAdded,
              OnContainedTreeNodesModified,
              OnContainedTreeNodesWillBeRemoved,
              OnContainedTreeNodesRemoved, null, null, null, null, null);
          }
        }

        // The write lock is taken only when at least one tree really was contained.
        if (setTreesToBeRemoved.Count > 0)
        {
          try
          {
            readWriteLock.EnterWriteLock();
            containedTrees.ExceptWith(setTreesToBeRemoved);
          }
          finally
          {
            readWriteLock.ExitWriteLock();
          }
          // The removed event uses the snapshot from before unhooking; it also prunes these nodes
          // from Nodes, so with emitEvents false the merged nodes stay in Nodes.
          if (emitEvents)
          {
            foreach (ITableTree<TKey> tree in setTreesToBeRemoved)
            {
              OnContainedTreeNodesRemoved(tree,
                new TableModelNodesRemovedEventArgs<TKey>(
                  setRemovedKeys[tree], setRemovedValues[tree]));
            }
          }
        }
      }
      finally
      {
        readWriteLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// Removes a table tree.
    /// </summary>
    /// <param name="tree">Removed table tree</param>
    public void RemoveTree(ITableTree<TKey> tree)
    {
      RemoveTrees(new[] { tree }, true);
    }

    #endregion

    #region Event handlers for contained trees

    /// <summary>
    /// A disposing source tree is removed with events, so its nodes leave the combined tree before
    /// it goes away.
    /// </summary>
    private void ContainedTreeOnWillBeDisposed(object sender, EventArgs eventArgs)
    {
      var tree = sender as ITableTree<TKey>;
      if (tree != null)
      {
        RemoveTree(tree);
      }
    }

    private void OnContainedTreeNodesAdded(
      object sender, TableModelNodeEventArgs<TKey> e)
    {
      var tree = sender as ITableTree<TKey>;
      if (tree != null)
      {
        // Nodes.Add throws on a duplicate key, so two contained trees sharing a non-null key
        // cannot both be added; key uniqueness across trees is a precondition.
        foreach (TKey key in e.EnumerateNodeKeys())
        {
          TKey parentKey = tree.GetParentKey(key);
          // A parent key missing from Nodes makes GetNode throw ArgumentException; top-level nodes
          // attach to the null-key root created in the constructor.
          GetNode(parentKey).AddChildKey(key);

          var node = new Node(parentKey, tree.GetValues(key));
          Nodes.Add(key, node);
        }
      }
      // The notification is raised even when sender is not a tree and nothing was merged.
      OnNodesAdded(e.EnumerateNodeKeys());
    }

    private void OnContainedTreeNodesModified(
      object sender, TableModelNodeEventArgs<TKey> e)
    {
      OnNodesModified(e.EnumerateNodeKeys());
    }

    private void OnContainedTreeNodesWillBeRemoved(
      object sender, TableModelNodeEventArgs<TKey> e)
    {
      OnNodesWillBeRemoved(e.EnumerateNodeKeys());
    }

    private void OnContainedTreeNodesRemoved(
      object sender, TableModelNodesRemovedEventArgs<TKey> e)
    {
      // Each removed node is unlinked from its parent before being dropped; GetNode throws if a
      // key was never merged.
      foreach (TKey nodeKey in e.EnumerateNodeKeys())
      {
        TKey parentKey = GetNode(nodeKey).ParentNodeKey;
        Node parentNode;
        if (TryGetNode(parentKey, out parentNode))
        {
          parentNode.RemoveChildKey(nodeKey, KeyGenerator);
        }
        Nodes.Remove(nodeKey);
      }
      OnNodesRemoved(e.EnumerateNodeKeys(), e.EnumerateValues());
    }

    #endregion

    #region Access

    #region Node

    protected override Node GetNode(TKey nodeKey)
    {
      Node node;
      if (Nodes.TryGetValue(nodeKey, out node))
      {
        return node;
      }
      throw new ArgumentException("Invalid nodeKey");
    }

    protected override bool TryGetNode(TKey nodeKey, out Node node)
    {
      return Nodes.TryGetValue(nodeKey, out node);
    }

    #endregion

    #region Key

    public override bool ContainsKey(TKey nodeKey)
    {
      LockRead();
      try
      {
        return Nodes.ContainsKey(nodeKey);
      }
      finally
      {
        UnlockRead();
      }
    }

    #endregion

    #region Values

    public override bool GetNodeKey(
      object value, uint columnIndex, out TKey nodeKey)
    {
      LockRead();
      try
      {
        foreach (KeyValuePair<TKey, Node> kvpNode in Nodes)
        {
          Node node = kvpNode.Value;
          object[] values = node.Values;
          // Values are compared with object.Equals, so equal boxed value types match.
          if (values != null && values.Length > columnIndex &&
            Equals(node.Values[columnIndex], value))
          {
            nodeKey = kvpNode.Key;
            return true;
          }
        }
      }
      finally
      {
        UnlockRead();
      }
      // Keys are unordered, so with several matching nodes any one of them can be returned.
      nodeKey = default(TKey);
      return false;
    }

    public override IEnumerable<Type> EnumerateColumnTypes()
    {
      LockRead();
      try
      {
        foreach (Type type in Columns.EnumerateColumnTypes())
        {
          yield return type;
        }
      }
      finally
      {
        UnlockRead();
      }
    }

    public override IEnumerable<object> EnumerateValues(uint columnIndex)
    {
      foreach (object[] values in EnumerateNodes())
      {
        if (values.Length > columnIndex)
        {
          yield return values[columnIndex];
        }
      }
    }

    public override IEnumerable<object> EnumerateValues(
      TKey parentNodeKey, uint columnIndex)
    {
      foreach (object[] values in EnumerateNodes(parentNodeKey))
      {
        if (values.Length > columnIndex)
        {
          yield return values[columnIndex];
        }
      }
    }

    /// <summary>
    /// Enumerates through values of given column of all direct child nodes of given
    /// parent
    /// </summary>
    /// <param name="parentNodeKey">Parent node</param>
    /// <param name="columnIndex">Column index</param>
    /// <param name="recursive">Recursion?</param>
    /// <returns>Enumarator through values of given column of all direct child nodes of
    /// given parent</returns>
    public override IEnumerable<object> EnumerateValues(
      TKey parentNodeKey, uint columnIndex, bool recursive)
    {
      // This overload checks columnIndex against the column count up front; the others just skip
      // short value arrays.
      if (columnIndex >= Columns.Count)
      {
        throw new ArgumentOutOfRangeException("columnIndex");
      }

      foreach (TKey nodeKey in EnumerateKeys(parentNodeKey))
      {
        object[] values = GetValues(nodeKey);
        if (values != null && values.Length > columnIndex)
        {
          yield return values[columnIndex];
        }
        // Depth-first: each child's value comes before its descendants' values.
        if (recursive)
        {
          foreach (object value in 
            EnumerateValues(nodeKey, columnIndex, true))
          {
            yield return value;
          }
        }
      }
    }

    #endregion

    #region Nodes

    public override IEnumerable<object[]> EnumerateNodes()
    {
      foreach (TKey nodeKey in EnumerateKeys())
      {
        yield return GetValues(nodeKey);
      }
    }

    public override IEnumerable<object[]> EnumerateNodes(TKey parentNodeKey)
    {
      foreach (TKey nodeKey in EnumerateKeys(parentNodeKey))
      {
        yield return GetValues(nodeKey);
      }
    }

    #endregion

    #region ColumnTypes

    public override Type GetColumnType(uint columnIndex)
    {
      LockRead();
      try
      {
        return Columns.GetType(columnIndex);
      }
      finally
      {
        UnlockRead();
      }
    }

    public override uint ColumnCount
    {
      get
      {
        LockRead();
        try
        {
          return Columns.Count;
        }
        finally
        {
          UnlockRead();
        }
      }
    }

    #endregion

    #region Count

    public override uint Count
    {
      get
      {
        LockRead();
        try
        {
          return (uint)Nodes.Count;
        }
        finally
        {
          UnlockRead();
        }
      }
    }

    #endregion

    #endregion

    #region Enumerable functions

    #region IEnumerable implementation

    public override IEnumerator GetEnumerator()
    {
      foreach (var values in EnumerateNodes())
      {
        yield return values;
      }
    }

    /// <summary>
    /// Takes the read lock of every contained tree, so callers see a consistent view across all
    /// sources; the own lock is held until UnlockRead, so no tree can be added or removed in
    /// between, and callers must pair each call with UnlockRead.
    /// </summary>
    public override void LockRead()
    {
      readWriteLock.EnterReadLock();
      try
      {
        foreach (ITableTree<TKey> tree in containedTrees)
        {
          tree.LockRead();
        }
      }
      catch
      {
        readWriteLock.ExitReadLock();
        throw;
      }
    }

    /// <summary>
    /// Releases the contained trees' read locks in the same set LockRead took them from, then the
    /// own read lock LockRead left held.
    /// </summary>
    public override void UnlockRead()
    {
      try
      {
        foreach (ITableTree<TKey> tree in containedTrees)
        {
          tree.UnlockRead();
        }
      }
      finally
      {
        readWriteLock.ExitReadLock();
      }
    }

    #endregion

    #region Enumerate over all node keys

    public override IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
    {
      LockRead();
      try
      {
        foreach (TKey nodeKey in Nodes.Keys)
        {
          yield return nodeKey;
        }
      }
      finally
      {
        UnlockRead();
      }
    }

    #endregion

    #region Enumerate over all nodes

    public override IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered()
    {
      LockRead();
      try
      {
        foreach (KeyValuePair<TKey, Node> kvpNode in Nodes)
        {
          yield return new KeyValuePair<TKey, object[]>
            (kvpNode.Key, kvpNode.Value.Values);
        }
      }
      finally
      {
        UnlockRead();
      }
    }

    #endregion

    #region Enumerate over all values of column

    public override IEnumerable<object> EnumerateAllValues(uint columnIndex)
    {
      LockRead();
      try
      {
        foreach (Node node in Nodes.Values)
        {
          object[] values = node.Values;
          // The root node is created without values, so null is skipped as in GetNodeKey.
          if (values != null && values.Length > columnIndex)
          {
            yield return values[columnIndex];
          }
        }
      }
      finally
      {
        UnlockRead();
      }
    }

    public override IEnumerable<TResult> EnumerateAllValues<TResult>(uint columnIndex)
    {
      LockRead();
      try
      {
        foreach (Node node in Nodes.Values)
        {
          object[] values = node.Values;
          if (values == null || values.Length <= columnIndex)
          {
            continue;
          }
          object value = values[columnIndex];
          // Values not of type TResult, including null, are skipped silently instead of throwing.
          if (!(value is TResult))
          {
            continue;
          }
          yield return (TResult)value;
        }
      }
      finally
      {
        UnlockRead();
      }
    }

    #endregion

    #endregion
  }
}
