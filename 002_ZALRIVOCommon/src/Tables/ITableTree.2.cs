using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  public interface ITableTree<TKey> : ITableModel<TKey>, ITableTree
  {
    /// <summary>
    /// Accumulator holding tree node events back while accumulating.
    /// </summary>
    TableTreeNodeEventAccumulator<TKey> EventAccumulator { get; }

    /// <summary>
    /// NodesMoved reports changes of parent; NodesReordered reports order changes under a parent.
    /// </summary>
    event EventHandler<TableModelNodeEventArgs<TKey>> NodesMoved;
    event EventHandler<TableTreeNodesReorderedEventArgs<TKey>> NodesReordered;

    /// <summary>
    /// Gets the flat index of the node.
    /// </summary>
    int GetNodeIndex(TKey nodeKey);
    /// <summary>
    /// index counts among the parent's direct sub nodes; false if out of range.
    /// </summary>
    bool TryGetNodeKeyAtIndex(TKey parentNodeKey, uint index, out TKey nodeKey);

    /// <summary>
    ///   Gets the depth of a node in the tree.
    /// </summary>
    /// <param name="nodeKey">
    ///   The node key to look up in the tree.
    /// </param>
    /// <returns>
    ///   Returns the depth of the node key in the tree, or (-1) if the node key is not in the tree.
    /// </returns>
    /// <remarks>
    ///   The depth of a root node equal to zero.
    ///   The depth of a direct sub node is the depth of the node referenced by <paramref name="nodeKey"/> plus 1.
    /// </remarks>
    int GetNodeDepth(TKey nodeKey);

    /// <summary>
    /// Sub node keys of the parent; the overload with reverse set walks them last to first.
    /// </summary>
    IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey);
    IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey, bool reverse);
    /// <summary>
    /// Values of one column for each direct sub node.
    /// </summary>
    IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex);
    IEnumerable<object[]> EnumerateNodes(TKey parentNodeKey);

    /// <summary>
    /// Number of direct sub nodes of the parent.
    /// </summary>
    uint GetChildCount(TKey parentNodeKey);

    /// <summary>
    ///   Gets the index of the node among the sub nodes of another node.
    /// </summary>
    /// <param name="parentNodeKey">
    ///   The node key of a tree in the tree.
    /// </param>
    /// <param name="nodeKey">
    ///   The node key of a node in the sub tree model of <paramref name="parentNodeKey"/>.
    /// </param>
    /// <returns>
    ///   Returns the index of the node key in the sub nodes of the parent node key.
    /// </returns>
    /// <remarks>
    ///   It is not tested if <paramref name="nodeKey" /> really is a sub node of
    ///   <paramref name="parentNodeKey"/>.
    /// </remarks>
    int GetChildIndex(TKey parentNodeKey, TKey nodeKey);

    /// <summary>
    /// Root nodes have the NullKey as parent.
    /// </summary>
    TKey GetParentKey(TKey nodeKey);
    /// <summary>
    /// Returns false instead of throwing for an unknown node.
    /// </summary>
    bool TryGetParentKey(TKey nodeKey, out TKey parentKey);

    /// <summary>
    /// enterNodeFunc decides whether the walk descends into a node's sub nodes.
    /// </summary>
    bool TryGetNextKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey nextKey);
    bool TryGetPreviousKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey previousKey);

    /// <summary>
    /// Checks whether the nodes can be moved at all.
    /// </summary>
    bool CanMoveNodes(IEnumerable<TKey> nodeKeys);
    /// <summary>
    /// Checks a move to a position relative to the reference node.
    /// </summary>
    bool CanMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition);
  }
}
