using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  public interface ITableModel<TKey> : ITableModel
  {
    /// <summary>
    /// NodesWillBeRemoved comes before removal, NodesRemoved after.
    /// </summary>
    event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;
    event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;
    event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;
    event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;

    /// <summary>
    /// Lets callers raise NodesModified for the given keys.
    /// </summary>
    void EmitNodesModified(IEnumerable<TKey> nodeKeys);

    /// <summary>
    /// Source of new keys and of key equality for this model.
    /// </summary>
    ITableModelKeyGenerator<TKey> KeyGenerator { get; }

    /// <summary>
    /// Key standing for no node.
    /// </summary>
    TKey NullKey { get; }

    bool ContainsKey(TKey nodeKey);

    /// <summary>
    /// columnIndex runs from 0 to ColumnCount - 1.
    /// </summary>
    object GetValue(TKey nodeKey, uint columnIndex);
    object[] GetValues(TKey nodeKey);

    /// <summary>
    /// TryGet variants return false instead of failing on a missing node.
    /// </summary>
    bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value);
    bool TryGetValue(TKey nodeKey, uint columnIndex, out object value);
    bool TryGetValues(TKey nodeKey, out object[] value);

    /// <summary>
    /// Next and previous follow model order; false means there is no such node.
    /// </summary>
    bool TryGetNextKey(TKey referenceKey, out TKey nextKey);
    bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey);

    /// <summary>
    /// Finds a node whose value in the given column matches value.
    /// </summary>
    bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey);
    bool GetNodeKey(ICollectionPath path, out TKey nodeKey);

    /// <summary>
    /// index is a flat position, counted without hierarchy.
    /// </summary>
    bool GetNodeKeyAtIndex(uint index, out TKey nodeKey);

    /// <summary>
    ///   Tells whether
    ///   ( the node exists in the model ) AND ( it does not have a "previous node key" )
    /// </summary>
    /// <param name="nodeKey">
    ///   The node key to look up in the tree.
    /// </param>
    /// <returns>
    ///   Returns whether the node key is the first one.
    /// </returns>
    bool IsFirstNode(TKey nodeKey);

    /// <summary>
    ///   Tells whether
    ///   ( the node exists in the model ) AND ( it does not have a "next node key" )
    /// </summary>
    /// <param name="nodeKey">
    ///   The node key to look up in the tree.
    /// </param>
    /// <returns>
    ///   Returns whether the node key is the last one.
    /// </returns>
    bool IsLastNode(TKey nodeKey);

    /// <summary>
    ///   Gets the index of the node in the table, ignoring hierarchy.
    /// </summary>
    /// <param name="nodeKey">
    ///   The node key to look up in the table.
    /// </param>
    /// <returns>
    ///   Returns the index of the node key in the tree, or (-1) if the node key is not in the table.
    /// </returns>
    int GetChildIndex(TKey nodeKey);

    /// <summary>
    ///   Gets the index of the node in the table, ignoring hierarchy.
    /// </summary>
    /// <param name="nodeKey">
    ///   The node key to look up in the table.
    /// </param>
    /// <param name="parentNodeKey">
    ///   The parent node key to which <paramref name="nodeKey"/> is an immediate sub node of.
    /// </param>
    /// <returns>
    ///   Returns the index of the node key in the tree, or (-1) if the node key is not in the table.
    /// </returns>
    int GetChildIndex(TKey nodeKey, out TKey parentNodeKey);

    /// <summary>
    /// Keys in model order.
    /// </summary>
    IEnumerable<TKey> EnumerateKeys();

    /// <summary>
    /// Path of per-level indexes from the root to the node.
    /// </summary>
    ICollectionPath GetNodePath(TKey nodeKey);
    /// <summary>
    /// Unordered enumeration for callers that do not need model order.
    /// </summary>
    IEnumerable<TKey> EnumerateAllNodeKeysUnordered();
    /// <summary>
    /// Each pair holds a node key and its value array.
    /// </summary>
    IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered();
  }
}
