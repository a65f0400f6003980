using System;
using System.Diagnostics.Contracts;
using System.Linq;
using ZALRIVO.Common.Tables;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  public class TableTreeNodeAndColumnCursor<TKey> : TableTreeNodeCursor<TKey>
  {
    private readonly TableTreeView<TKey> treeView;

    /// <summary>
    /// Counts visible columns of the current node's column set, not all columns of that set.
    /// </summary>
    public uint ColumnIndex { get; private set; }

    public TableTreeNodeAndColumnCursor(TableTreeView<TKey> treeView, uint columnIndex) : base(treeView.Model)
    {
      this.treeView = treeView;
      this.ColumnIndex = columnIndex;
    }

    public TableTreeNodeAndColumnCursor(TableTreeView<TKey> treeView, TKey nodeKey, uint columnIndex) : base(treeView.Model, nodeKey)
    {
      this.treeView = treeView;
      this.ColumnIndex = columnIndex;
    }

    /// <summary>
    /// Returns zero when no column set is registered for the node's type, so callers must handle a
    /// node without columns.
    /// </summary>
    private uint GetVisibleColumnCount(TKey nodeKey)
    {
      var nodeType = this.treeView.GetNodeType(nodeKey);
      var columnSet = this.treeView.ColumnSets.Get(nodeType);
      return columnSet != null ? (uint) columnSet.EnumerateVisibleColumns().Count() : 0;
    }

    public override bool MovePrevious()
    {
      // Moves one visible column left. At column zero it wraps to the last visible column of the
      // previous node, and an out-of-range index is clamped to the last column.
      var visibleColumnIndex = this.ColumnIndex;
      // if the current visible column index has been set to zero?
      if (visibleColumnIndex == 0)
      {
        // then try to move the column index to the previous node
        while (base.MovePrevious())
        {
          // and if this could be done successfully and the previous node has visible columns, set
          // the column index to the last visible column of the previous node
          var previousColumnCount = GetVisibleColumnCount(this.NodeKey);
          if (previousColumnCount > 0)
          {
            this.ColumnIndex = previousColumnCount - 1;
            return true;
          }
        }
        // but if this failed, do nothing at all because this cursor is already at the first node.
        return false;
      }
      var visibleColumnIndexCount = GetVisibleColumnCount(this.NodeKey);
      // An index past the end can remain after the node changed or columns were hidden. Clamping
      // counts as a successful move.
      if (visibleColumnIndex >= visibleColumnIndexCount)
      {
        if (visibleColumnIndexCount == 0)
        {
          this.ColumnIndex = 0;
          return this.MovePrevious();
        }
        this.ColumnIndex = visibleColumnIndexCount - 1;
        return true;
      }
      // if the current column index points to a valid visible column for the current node and is not
      // the first visible column, just set the column index to the previous visible column index
      this.ColumnIndex = visibleColumnIndex - 1;
      return true;
    }

    /// <summary>
    /// Moves one visible column right. At the last column it advances through following nodes,
    /// skipping every node that has no visible columns.
    /// </summary>
    public override bool MoveNext()
    {
      var visibleColumnIndexCount = GetVisibleColumnCount(this.NodeKey);
      var desiredColumnIndex = this.ColumnIndex + 1;
      if (desiredColumnIndex < visibleColumnIndexCount)
      {
        // if the current column index points to a valid visible column for the current node and is not
        // the last visible column, just set the column index to the next visible column index
        this.ColumnIndex = desiredColumnIndex;
        return true;
      }
      else
      {
        // if the current  node points to the last visible column of the current node and we are still
        // inside the tree
        while (base.MoveNext())
        {
          // move our node key to the next node and try to find the next node which has visible
          // columns. if such exists, set the column index to zero otherwise continue with the next node
          visibleColumnIndexCount = this.GetVisibleColumnCount(this.NodeKey);
          if (visibleColumnIndexCount > 0)
          {
            this.ColumnIndex = 0;
            return true;
          }
        }
        // if the next node doesn't reference any visible columns or the next node
        // is actually the null key, then do nothing at all because this
        // cursor is already at the last node.
        return false;
      }
    }
  }
}
