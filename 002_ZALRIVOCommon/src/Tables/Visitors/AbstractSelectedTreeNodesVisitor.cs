/*
 * A base visitor that forwards selected nodes and their whole subtrees to abstract callbacks, and
 * walks everything else through. A stack of saved selection flags keeps track of whether the walk
 * is inside a selected subtree. The firstSelected argument tells the subclass whether a node is
 * the top of such a subtree or lies inside one.
 */
using System.Collections.Generic;
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables.Visitors
{
public abstract class AbstractSelectedTreeNodesVisitor<TKey> : ITableTreeVisitor<TKey>
{
    private readonly ISet<TKey> selectedNodeKeys;
    private readonly bool recursive;
    private bool selected;
    /// <summary>
    /// One saved flag per node entered but not yet left.
    /// </summary>
    private readonly Stack<bool> selectedStack;

    protected AbstractSelectedTreeNodesVisitor(ISet<TKey> selectedNodeKeys, bool recursive)
    {
        this.selectedNodeKeys = selectedNodeKeys;
        this.recursive = recursive;
        this.selectedStack = new Stack<bool>();
    }

    public TraversalControlCommand Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject)
    {
        // Unselected nodes are always entered, so selected nodes at any depth are reached.
        return selected || this.selectedNodeKeys.Contains(nodeKey) ? this.VisitSelected (traversal, tableTree, nodeKey, visitedObject) : TraversalControlCommand.VisitAndEnter;
    }

    public bool Enter(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject)
    {
        // Pushed before any early return so the matching Leave has an entry to pop; popped here
        // again when entry is refused, since no Leave follows.
        this.selectedStack.Push(this.selected);

        if (selected)
        {
            // Inside a selected subtree, so this node is not the first selected one.
            bool enteredSelected = this.EnterSelected(traversal, tableTree, nodeKey, enteredObject, false);
            if (!enteredSelected) this.selected = this.selectedStack.Pop();
            return enteredSelected;
        }

        // A key in the set starts a new selected subtree. A node outside the set is entered
        // without calling the subclass.
        this.selected = this.selectedNodeKeys.Contains(nodeKey);

        // Short-circuit: EnterSelected is called only for a node whose own key is in the set.
        bool enteredNode = !this.selected || this.EnterSelected (traversal, tableTree, nodeKey, enteredObject, true);
        if (!enteredNode) this.selected = this.selectedStack.Pop();
        return enteredNode;
    }

    public void Leave(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject)
    {
        bool was_selected = this.selected;
        // Restoring first lets the next line work out firstSelected. If the parent state was
        // unselected, this node began the selected subtree. For example, when set key A contains
        // child B, leaving B passes false and leaving A passes true.
        this.selected = this.selectedStack.Pop();
        if (was_selected)
        {
            this.LeaveSelected (traversal, tableTree, nodeKey, leftObject, !this.selected);
        }
    }

    public abstract TraversalControlCommand VisitSelected(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject);

    /// <summary>
    /// firstSelected is true only for the node whose own key put the walk into selected mode.
    /// </summary>
    public abstract bool EnterSelected(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject, bool firstSelected);

    public abstract void LeaveSelected(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject, bool firstSelected);
}
}
