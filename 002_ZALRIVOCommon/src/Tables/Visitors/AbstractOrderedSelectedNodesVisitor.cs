/*
 * A base visitor that passes selected nodes, and every node below a selected one, to the
 * subclass's callbacks. For unselected nodes it only keeps the walk going through groups. A stack
 * saves the selection flag on each Enter and restores it on Leave, so the flag is true only inside
 * a selected subtree.
 */
using System.Collections.Generic;
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables.Visitors
{
public abstract class AbstractOrderedSelectedNodesVisitor<TKey> : ITableTreeVisitor<TKey>
{
    private readonly bool recursive;
    protected readonly ISet<TKey> SelectedNodeKeys;
    /// <summary>
    /// True while the walk is inside a selected node's subtree.
    /// </summary>
    private bool selected;
    protected abstract TraversalControlCommand VisitSelected(TKey nodeKey, object value);
    protected abstract bool EnterSelected(TKey nodeKey, object value);
    protected abstract void LeaveSelected(TKey nodeKey, object value);
    protected abstract bool IsGroup(TKey nodeKey, object value);

    /// <summary>
    /// Holds the flag from outside each entered node, one entry per node that Enter has not yet
    /// closed.
    /// </summary>
    private readonly Stack<bool> selectedStack = new Stack<bool>();

    protected AbstractOrderedSelectedNodesVisitor(ISet<TKey> selectedNodeKeys, bool recursive)
    {
        this.SelectedNodeKeys = selectedNodeKeys;
        this.recursive = recursive;
    }

    public TraversalControlCommand Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject)
    {
        // Descendants of a selected node count as selected even when their own keys are not in the
        // set.
        if (selected || this.SelectedNodeKeys.Contains(nodeKey))
        {
            return this.VisitSelected(nodeKey, visitedObject);
        }

        // Unselected leaves are visited but not entered. Unselected groups are entered so that
        // selected nodes deeper down can still be reached.
        if (!this.IsGroup(nodeKey, visitedObject))
        {
            return TraversalControlCommand.Visit;
        }

        return TraversalControlCommand.VisitAndEnter;
    }

    public bool Enter(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject)
    {
        // Pushed first so that Leave, or the refusal below, can restore the outer state.
        this.selectedStack.Push(selected);

        if (this.selected || this.SelectedNodeKeys.Contains(nodeKey))
        {
            this.selected = true;

            // The node is entered only when the subclass agrees and the visitor is recursive.
            // Otherwise selected nodes are handled at their own level only.
            if (this.EnterSelected(nodeKey, enteredObject) && this.recursive)
            {
                return true;
            }

            // Entry is refused, so no Leave will pop the entry pushed above.
            this.selected = this.selectedStack.Pop();
            return false;
        }

        return this.IsGroup(nodeKey, enteredObject);
    }

    public void Leave(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject)
    {
        if (this.selected)
        {
            this.LeaveSelected (nodeKey, leftObject);
        }

        // LeaveSelected runs before the restore, while the flag still reflects the node being
        // left.
        this.selected = this.selectedStack.Pop();
    }
}
}
