/*
 * Static helpers for a TableTreeView work through its model, its selection, its per-node-type
 * column sets and its column selection. Column lookups go from node key to node type to column
 * set, and a column selection holds one selected visible column index per node type. Other helpers
 * measure a column's widest content over the tree, test or clear the editable renderers of the
 * selected cell, select every node reachable through expanded parents, expand ancestors so that
 * nodes become visible, and cycle the sort order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Linq;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Tables.Visitors;
using ZALRIVO.Common.Traversal;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  public static class TableTreeViewHelpers
  {
    /// <summary>
    /// For each key the tree enumerates, this sums the requested widths of the column's visible
    /// renderers that accept that node, then keeps the largest sum. Example: a node whose renderers
    /// need 20 and 30 gives 50, and a node needing 40 leaves the result at 50. The result is 0 when
    /// there is no model or no renderer qualifies.
    /// </summary>
    public static uint GetRequestedColumnContentWidth<TKey>(TableTreeView<TKey> tableTreeView,
      TableTreeViewColumn<TKey> column)
    {
      var maxContentWidth = 0u;
      var tree = tableTreeView.Model;
      if (tree != null)
      {
        try
        {
          // The read lock is held for the whole walk and released in finally, even if a renderer
          // throws.
          tree.LockRead();
          using (var keyEnumerator = tree.EnumerateKeysRecursiveRootToLeaves().GetEnumerator())
          {
            while (keyEnumerator.MoveNext())
            {
              var nodeKey = keyEnumerator.Current;
              var requestedContentWidth = 0u;
              var nodeInfo = tableTreeView.GetOrCreateNodeInfo(nodeKey, false, true);
              using (var cellRendererEnumerator = column.EnumerateCellRenderers().GetEnumerator())
              {
                while (cellRendererEnumerator.MoveNext())
                {
                  var current = cellRendererEnumerator.Current;
                  if (current.Visible &&
                    column.UpdateCellRenderer(current, nodeInfo, tree, nodeKey))
                  {
                    // Clears the width left from an earlier layout before asking for the size,
                    // with an empty bounds rectangle.
                    current.Width = 0;
                    var cellBounds = Rectangle.Empty;
                    int cellAlignX, cellAlignY;
                    uint cellRequestedWidth, cellRequestedHeight;
                    current.GetSize(tableTreeView, ref cellBounds, out cellAlignX, out cellAlignY,
                                    out cellRequestedWidth, out cellRequestedHeight);
                    requestedContentWidth = requestedContentWidth + cellRequestedWidth;
                  }
                }
              }
              maxContentWidth = Math.Max(requestedContentWidth, maxContentWidth);
            }
          }
        }
        finally
        {
          tree.UnlockRead();
        }
      }
      return maxContentWidth;
    }

    /// <summary>
    /// True only when there is a primary selected node, its node type has a selected visible
    /// column, and that column has at least one editable renderer.
    /// </summary>
    public static bool CanClearCell<TKey>(TableTreeView<TKey> treeView)
    {
      TKey nodeKey;
      if (treeView.Selection.Count > 0 && treeView.Selection.GetPrimarySelection(out nodeKey))
      {
        var nodeType = treeView.GetNodeType(nodeKey);
        uint columnSetIndex;
        if (treeView.ColumnSelection.GetSelectedIndex((uint) nodeType, out columnSetIndex))
        {
          var columnSet = treeView.ColumnSets.Get(nodeType);
          var column = columnSet.GetVisibleColumn(columnSetIndex);
          foreach (var current in column.EnumerateCellRenderers())
          {
            if (current.Mode == CellRendererMode.Editable)
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Same lookup as CanClearCell, but clears every editable renderer of the column and returns
    /// true if any were cleared.
    /// </summary>
    public static bool ClearCell<TKey>(TableTreeView<TKey> treeView)
    {
      TKey nodeKey;
      if (treeView.Selection.Count > 0 && treeView.Selection.GetPrimarySelection(out nodeKey))
      {
        var nodeType = treeView.GetNodeType(nodeKey);
        uint columnSetIndex;
        if (treeView.ColumnSelection.GetSelectedIndex((uint) nodeType, out columnSetIndex))
        {
          var columnSet = treeView.ColumnSets.Get(nodeType);
          var column = columnSet.GetVisibleColumn(columnSetIndex);
          bool result = false;
          foreach (var current in column.EnumerateCellRenderers())
          {
            if (current.Mode == CellRendererMode.Editable)
            {
              current.ClearContent();
              result = true;
            }
          }
          return result;
        }
      }
      return false;
    }

    public static void SelectAll<TKey>(TableTreeView<TKey> treeView)
    {
      if (treeView != null)
      {
        var tree = treeView.Model;
        if (tree != null)
        {
          // Remembers the primary selection so that the new selection keeps it when one existed.
          var currentSelection = treeView.Selection.GetPrimarySelection(out TKey primarySelectedNodeKey);
          var visibleNodeSet = new HashSet<TKey>();
          var collectVisibleTreeNodeVisitor = new CollectVisibleTreeNodeVisitor<TKey>(visibleNodeSet, treeView.IsNodeExpanded);
          // Starting from the null key, this visits the whole tree; the visitor decides which
          // children are entered.
          tree.TraverseSubNodes(tree.NullKey, collectVisibleTreeNodeVisitor);
          if (currentSelection)
            treeView.Selection.Set(visibleNodeSet, primarySelectedNodeKey);
          else
            treeView.Selection.Set(visibleNodeSet);
        }
      }
    }

    /// <summary>
    /// Collects every visited key; Enter reports the node's expanded state back to the traversal,
    /// so descent follows what the view has expanded.
    /// </summary>
    private class CollectVisibleTreeNodeVisitor<TKey> : ITableTreeVisitor<TKey>
    {
      private readonly Func<TKey, bool> isNodeExpandedFunc;

      public ISet<TKey> VisibleNodeKeys { get; private set; }

      public CollectVisibleTreeNodeVisitor(ISet<TKey> visibleNodeKeys, Func<TKey, bool> isNodeExpandedFunc)
      {
        // A null set is replaced with a fresh one, so VisibleNodeKeys is never null.
        this.VisibleNodeKeys = visibleNodeKeys ?? new HashSet<TKey>();
        this.isNodeExpandedFunc = isNodeExpandedFunc;
      }

      /// <inheritdoc />
      public TraversalControlCommand Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject)
      {
        this.VisibleNodeKeys.Add(nodeKey);
        return TraversalControlCommand.VisitAndEnter;
      }

      /// <inheritdoc />
      public bool Enter(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject)
      {
        return this.isNodeExpandedFunc(nodeKey);
      }

      /// <inheritdoc />
      public void Leave(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject)
      {
      }
    }

    /// <summary>
    /// Indexes among all columns of the node type's column set, and returns null when that type has
    /// no column set.
    /// </summary>
    public static TableTreeViewColumn<TKey> GetColumn<TKey>(TableTreeView<TKey> treeView, TKey nodeKey,
      uint columnIndex)
    {
      var nodeType = treeView.GetNodeType(nodeKey);
      var columnSet = treeView.ColumnSets.Get(nodeType);
      return columnSet != null ? columnSet.GetColumn(columnIndex) : null;
    }

    /// <summary>
    /// Like GetColumn, but the index counts only visible columns.
    /// </summary>
    public static TableTreeViewColumn<TKey> GetVisibleColumn<TKey>(TableTreeView<TKey> treeView, TKey nodeKey,
      uint columnIndex)
    {
      var nodeType = treeView.GetNodeType(nodeKey);
      var columnSet = treeView.ColumnSets.Get(nodeType);
      return columnSet != null ? columnSet.GetVisibleColumn(columnIndex) : null;
    }

    /// <summary>
    /// The column selection is stored per node type, so each type is handled once, for the first
    /// key of that type. Types whose column set lacks columnId keep their old selection.
    /// </summary>
    public static void SetColumnSelection<TKey>(TableTreeView<TKey> treeView, IEnumerable<TKey> nodeKeys,
      string columnId)
    {
      var done = new HashSet<int>();
      foreach (var nodeKey in nodeKeys)
      {
        var nodeType = treeView.GetNodeType(nodeKey);
        if (!done.Contains(nodeType))
        {
          var columnSet = treeView.ColumnSets.Get(nodeType);
          if (columnSet != null &&
            columnSet.GetColumn(columnId, true, out TableTreeViewColumn<TKey> column, out uint index))
          {
            treeView.ColumnSelection.SetSelectedIndex((uint) nodeType, index);
          }
          done.Add(nodeType);
        }
      }
    }

    /// <summary>
    /// On failure, column is null and index is 0. If a selection exists but no visible column sits
    /// at that index, index keeps the stored value and the result is false.
    /// </summary>
    public static bool GetColumnSelection<TKey>(TableTreeView<TKey> treeView, TKey nodeKey, out TableTreeViewColumn<TKey> column, out uint index)
    {
      var nodeType = treeView.GetNodeType(nodeKey);
      var columnSet = treeView.ColumnSets.Get(nodeType);
      if ((columnSet != null) && treeView.ColumnSelection.GetSelectedIndex((uint)nodeType, out index))
        return (column = columnSet.GetVisibleColumn(index)) != null;
      column = default(TableTreeViewColumn<TKey>);
      index = 0;
      return false;
    }
    
    /// <summary>
    /// Cycles None, then Ascending, then Descending, then back to None; any other value maps to
    /// None.
    /// </summary>
    public static TreeListViewSortOrder GetNextSortOrder(TreeListViewSortOrder currentSortOrder)
    {
      switch (currentSortOrder)
      {
        case TreeListViewSortOrder.None:
          return TreeListViewSortOrder.Ascending;
        case TreeListViewSortOrder.Descending:
          return TreeListViewSortOrder.None;
        case TreeListViewSortOrder.Ascending:
          return TreeListViewSortOrder.Descending;
      }
      return TreeListViewSortOrder.None;
    }
    
    /// <summary>
    /// Ensures that node that is to be referenced with <paramref name="nodeKey"/> is visible (expanded upto the root).
    /// </summary>
    /// <param name="tableTreeView">The tree-list-view in which the node shall be expanded.</param>
    /// <param name="nodeKey">The node key which shall be expanded.</param>
    public static void EnsureNodeVisible<TKey>(TableTreeView<TKey> tableTreeView, TKey nodeKey)
    {
      if (tableTreeView != null)
      {
        var tableTree = tableTreeView.Model;
        // Expands the parent and every key on the way to the root, not the node itself. A node
        // that has no parent, or a key missing from the tree, changes nothing.
        if ((tableTree != null) && tableTree.ContainsKey(nodeKey))
      if (tableTree.TryGetParentKey(nodeKey, out TKey parentNodeKey))
          {
            var expandKeys = tableTree.EnumerateKeysFromNodeToRoot(parentNodeKey).ToArray();
            tableTreeView.Expand(expandKeys);
          }
      }
    }

    /// <summary>
    /// Ensures that nodes that are in the given <paramref name="nodeKeys"/> references is visible (expanded upto the root).
    /// </summary>
    /// <param name="tableTreeView">The tree-list-view in which the nodes shall be expanded.</param>
    /// <param name="nodeKeys">The node keys which shall be expanded.</param>
    public static void EnsureNodesVisible<TKey>(TableTreeView<TKey> tableTreeView, IEnumerable<TKey> nodeKeys)
    {
      if (tableTreeView != null)
      {
        var tableTree = tableTreeView.Model;
        if (tableTree != null)
        {
          // A set, so that ancestors shared by several nodes are expanded only once; all of them
          // go to a single Expand call.
          var expandKeys = new HashSet<TKey>();
          foreach (var nodeKey in nodeKeys)
          {
            TKey parentNodeKey;
            if (tableTree.ContainsKey(nodeKey) && tableTree.TryGetParentKey(nodeKey, out parentNodeKey))
            {
              expandKeys.AddRange(tableTree.EnumerateKeysFromNodeToRoot(parentNodeKey));
            }
          }
          if (expandKeys.Count > 0)
          {
            tableTreeView.Expand(expandKeys);
          }
        }
      }
    }

    public static TKey GetPrimarySelection<TKey>(TableTreeView<TKey> tableTreeView)
    {
      if (tableTreeView != null)
      {
        // The boolean result is ignored, so the key comes back even when there is no primary
        // selection.
        tableTreeView.Selection.GetPrimarySelection(out TKey result);
        return result;
      }
      throw new ArgumentNullException("tableTreeView");
    }
    
    public static bool IsNullKey<TKey>(this TableTreeView<TKey> tableTreeView, TKey nodeKey)
    {
      if (tableTreeView != null)
      {
        var tableTree = tableTreeView.Model;
        if (tableTree != null)
        {
          return tableTree.KeyGenerator.IsNullKey(nodeKey);
        }
      }
      // Without a view or model, the key counts as null when it equals default(TKey), for example
      // 0 for int keys.
      return EqualityComparer<TKey>.Default.Equals(nodeKey, default(TKey));
    }
  }
}
