/*
 * Walks a table tree depth-first from a given node, reading each node's value from one column and
 * running the handlers that GetObjectHandlers returns for that value's runtime type. Type visitors
 * run before descent, traversers run between PushObject and PopObject, and modifiers run after the
 * subtree. An optional ITableTreeVisitor steers the walk through the command it returns from Visit
 * (Abort, the Visit flag, the Enter flag) and through its Enter result, and it receives Leave
 * after a node's children. The full-walk overloads recurse through TraverseSubNodes or
 * TraverseSubNodesInternal. VisitSingle, EnterSingle, TraverseSingle and LeaveSingle expose the
 * same steps separately, so a caller can drive one node at a time.
 */
namespace ZALRIVO.Common.Tables.Traversal
{
using System.Collections.Generic;
using ZALRIVO.Common.Tables.Visitors;
using ZALRIVO.Common.Traversal;

public class TableTreeTraversal<TKey> : AbstractTraversal<ITableTreeTraverser<TKey>, ITableTreeTypeVisitor<TKey>, ITableTreeModifier<TKey>>, ITableTreeTraversal<TKey>
{
    public TableTreeTraversal()
    {
        // By default, column 0 is the column read for each node's value.
        this.ColumnIndex = 0;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TableTreeTraversal{TKey}"/> class.
    /// </summary>
    /// <param name="columnIndex">Index of the column to use for traversal.</param>
    public TableTreeTraversal(uint columnIndex)
    {
        this.ColumnIndex = columnIndex;
    }

    /// <summary>
    /// Gets the index of the column to traverse.
    /// </summary>
    public uint ColumnIndex { get; private set; }

    #region ITableTreeTraversal implementation

    /// <summary>
    /// Runs the single steps in order: VisitSingle, then EnterSingle, TraverseSingle,
    /// TraverseSubNodes and LeaveSingle. The TryGetValue result is not checked, so the start node
    /// is walked even without a value, as the null root has none.
    /// </summary>
    public void Traverse(ITableTree<TKey> tableTree, TKey nodeKey, ITableTreeVisitor<TKey> visitor)
    {
        object theObject;
        tableTree.TryGetValue(nodeKey, ColumnIndex, out theObject);
        var cmd = VisitSingle(tableTree, nodeKey, theObject, visitor);
        if (cmd == TraversalControlCommand.Abort)
        {
            return;
        }

        // Without the Enter flag the walk ends after the visit, with no push, no children, no
        // Leave and no modifiers.
        if (cmd.HasFlag(TraversalControlCommand.Enter))
        {
            // EnterSingle pushes only when the visitor agrees, so a refused Enter also skips
            // LeaveSingle and its pop, which keeps pushes and pops paired.
            if (EnterSingle(tableTree, nodeKey, theObject, visitor))
            {
                // TraverseSingle calls GetType on the value, so a node without a value, such as
                // the null root, skips its traversers but still has its children walked.
                if (theObject != null)
                {
                    TraverseSingle(tableTree, nodeKey, theObject, visitor);
                }

                // This public overload drops the Abort result, so an Abort inside the subtree
                // still lets LeaveSingle run for the start node.
                TraverseSubNodes(tableTree, nodeKey, visitor);
                LeaveSingle(tableTree, nodeKey, theObject, visitor);
            }
        }
    }

    /// <summary>
    /// If the start node has no value in the column, or no handlers for its type, nothing runs, not
    /// even for its children.
    /// </summary>
    public void Traverse(ITableTree<TKey> tableTree, TKey nodeKey, object rootObject)
    {
        object theObject;
        if (tableTree.TryGetValue(nodeKey, ColumnIndex, out theObject))
        {
            List<ITableTreeTraverser<TKey>> objectTraversers;
            List<ITableTreeTypeVisitor<TKey>> objectTypeVisitors;
            HashSet<ITableTreeModifier<TKey>> objectModifiers;
            if (GetObjectHandlers(theObject.GetType(), out objectTraversers, out objectTypeVisitors, out objectModifiers))
            {
                foreach (var objectTypeVisitor in objectTypeVisitors)
                {
                    objectTypeVisitor.Visit(this, tableTree, nodeKey, theObject);
                }

                try
                {
                    // The pop sits in finally, so a throwing traverser or child still pops this
                    // node before the exception leaves.
                    this.PushObject(tableTree, nodeKey, theObject);
                    foreach (var objectTraverser in objectTraversers)
                    {
                        objectTraverser.TraverseObjects(this, null, tableTree, nodeKey, theObject);
                    }

                    this.TraverseSubNodes(tableTree, nodeKey);
                }
                finally
                {
                    this.PopObject(tableTree, nodeKey, theObject);
                }

                // Modifiers run after the whole subtree has been walked and this node popped, e.g.
                // a parent's modifier runs after its children's modifiers.
                foreach (var objectModifier in objectModifiers)
                {
                    objectModifier.Modify(this, tableTree, nodeKey, theObject);
                }
            }
        }
    }

    /// <summary>
    /// Does the same walk as the visitor-less overload, but each node is first offered to the
    /// visitor. Unlike Traverse(tableTree, nodeKey, visitor), a start node without a value is not
    /// walked at all.
    /// </summary>
    public void Traverse(ITableTree<TKey> tableTree, TKey nodeKey, object rootObject, ITableTreeVisitor<TKey> visitor)
    {
        object theObject;
        if (tableTree.TryGetValue(nodeKey, ColumnIndex, out theObject))
        {
            List<ITableTreeTraverser<TKey>> objectTraversers;
            List<ITableTreeTypeVisitor<TKey>> objectTypeVisitors;
            HashSet<ITableTreeModifier<TKey>> objectModifiers;
            if (this.GetObjectHandlers(theObject.GetType(), out objectTraversers, out objectTypeVisitors, out objectModifiers))
            {
                // An Abort ends the walk before any handler runs. Without the Visit flag, type
                // visitors and modifiers are both skipped for this node, while Enter alone still
                // allows descent.
                var cmd = visitor.Visit(this, tableTree, nodeKey, theObject);
                if (cmd == TraversalControlCommand.Abort)
                {
                    return;
                }

                if (cmd.HasFlag(TraversalControlCommand.Visit))
                {
                    foreach (var objectTypeVisitor in objectTypeVisitors)
                    {
                        objectTypeVisitor.Visit(this, tableTree, nodeKey, theObject);
                    }
                }

                if (cmd.HasFlag(TraversalControlCommand.Enter))
                {
                    if (visitor.Enter(this, tableTree, nodeKey, theObject))
                    {
                        try
                        {
                            this.PushObject(tableTree, nodeKey, theObject);
                            foreach (var objectTraverser in objectTraversers)
                            {
                                objectTraverser.TraverseObjects(this, visitor, tableTree, nodeKey, theObject);
                            }

                            // An Abort from below returns at once, skipping Leave and the
                            // modifiers for this node; the finally still pops it.
                            if (this.TraverseSubNodesInternal(tableTree, nodeKey, visitor) == TraversalControlCommand.Abort)
                            {
                                return;
                            }

                            visitor.Leave(this, tableTree, nodeKey, theObject);
                        }
                        finally
                        {
                            this.PopObject(tableTree, nodeKey, theObject);
                        }
                    }
                }

                if (cmd.HasFlag(TraversalControlCommand.Visit))
                {
                    foreach (var objectModifier in objectModifiers)
                    {
                        objectModifier.Modify(this, tableTree, nodeKey, theObject);
                    }
                }
            }
            else
            {
                // A value whose type has no registered handlers still goes to the visitor and can
                // have its children walked, but there is nothing to push or pop.
                var cmd = visitor.Visit(this, tableTree, nodeKey, theObject);
                if (cmd.HasFlag(TraversalControlCommand.Enter))
                {
                    if (visitor.Enter(this, tableTree, nodeKey, theObject))
                    {
                        if (this.TraverseSubNodesInternal(tableTree, nodeKey, visitor) == TraversalControlCommand.Abort)
                        {
                            return;
                        }

                        visitor.Leave(this, tableTree, nodeKey, theObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// In this visitor-less recursion, a child whose value is missing, or whose type has no
    /// handlers, is skipped together with its whole subtree. Children are taken in the order
    /// EnumerateKeys yields them.
    /// </summary>
    public void TraverseSubNodes(ITableTree<TKey> tableTree, TKey nodeKey)
    {
        foreach (var childNodeKey in tableTree.EnumerateKeys(nodeKey))
        {
            object theObject;
            if (tableTree.TryGetValue(childNodeKey, ColumnIndex, out theObject))
            {
                List<ITableTreeTraverser<TKey>> objectTraversers;
                List<ITableTreeTypeVisitor<TKey>> objectTypeVisitors;
                HashSet<ITableTreeModifier<TKey>> objectModifiers;
                if (this.GetObjectHandlers(theObject.GetType(), out objectTraversers, out objectTypeVisitors, out objectModifiers))
                {
                    foreach (var childObjectTypeVisitor in objectTypeVisitors)
                    {
                        childObjectTypeVisitor.Visit(this, tableTree, childNodeKey, theObject);
                    }

                    try
                    {
                        this.PushObject(tableTree, childNodeKey, theObject);
                        foreach (var objectTraverser in objectTraversers)
                        {
                            objectTraverser.TraverseObjects(this, null, tableTree, childNodeKey, theObject);
                        }

                        // Recursion depth follows tree depth, one stack frame per level.
                        this.TraverseSubNodes(tableTree, childNodeKey);
                    }
                    finally
                    {
                        this.PopObject(tableTree, childNodeKey, theObject);
                    }

                    foreach (var objectModifier in objectModifiers)
                    {
                        // Modifiers receive the child's own key.
                        objectModifier.Modify(this, tableTree, childNodeKey, theObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This wrapper discards the result, so callers cannot tell whether the visitor aborted.
    /// </summary>
    public void TraverseSubNodes(ITableTree<TKey> tableTree, TKey nodeKey, ITableTreeVisitor<TKey> visitor)
    {
        this.TraverseSubNodesInternal(tableTree, nodeKey, visitor);
    }

    /// <summary>
    /// Returns Abort as soon as a visitor or a nested call returns Abort, and returns Skip once all
    /// children are done; callers check only for Abort. Unlike the visitor-less TraverseSubNodes,
    /// children without handlers are still descended into. With a null visitor, every child with
    /// handlers is processed, with no chance to stop.
    /// </summary>
    private TraversalControlCommand TraverseSubNodesInternal(ITableTree<TKey> tableTree, TKey nodeKey, ITableTreeVisitor<TKey> visitor)
    {
        foreach (var childNodeKey in tableTree.EnumerateKeys(nodeKey))
        {
            object theObject;
            if (tableTree.TryGetValue(childNodeKey, ColumnIndex, out theObject))
            {
                List<ITableTreeTraverser<TKey>> objectTraversers;
                List<ITableTreeTypeVisitor<TKey>> objectTypeVisitors;
                HashSet<ITableTreeModifier<TKey>> objectModifiers;
                if (this.GetObjectHandlers(theObject.GetType(), out objectTraversers, out objectTypeVisitors, out objectModifiers))
                {
                    if (visitor != null)
                    {
                        var cmd = visitor.Visit(this, tableTree, childNodeKey, theObject);
                        if (cmd == TraversalControlCommand.Abort)
                        {
                            return TraversalControlCommand.Abort;
                        }

                        // Type visitors need the Visit flag; Enter alone allows descent without
                        // them.
                        if (cmd.HasFlag(TraversalControlCommand.Visit))
                        {
                            foreach (var childObjectTypeVisitor in objectTypeVisitors)
                            {
                                childObjectTypeVisitor.Visit(this, tableTree, childNodeKey, theObject);
                            }
                        }

                        if (cmd.HasFlag(TraversalControlCommand.Enter))
                        {
                            // A false Enter skips the push, the traversers, the children and Leave
                            // for this child.
                            if (visitor.Enter(this, tableTree, childNodeKey, theObject))
                            {
                                try
                                {
                                    this.PushObject(tableTree, childNodeKey, theObject);
                                    foreach (var objectTraverser in objectTraversers)
                                    {
                                        // Child traversers are given the active visitor, as at
                                        // the root.
                                        objectTraverser.TraverseObjects(this, visitor, tableTree, childNodeKey, theObject);
                                    }

                                    // On Abort, the return inside try still reaches finally, so
                                    // the child is popped. Its Leave and modifiers never run, and
                                    // later siblings are not visited.
                                    if (this.TraverseSubNodesInternal(tableTree, childNodeKey, visitor) == TraversalControlCommand.Abort)
                                    {
                                        return TraversalControlCommand.Abort;
                                    }

                                    visitor.Leave(this, tableTree, childNodeKey, theObject);
                                }
                                finally
                                {
                                    this.PopObject(tableTree, childNodeKey, theObject);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no visitor, every child with handlers gets its type visitors,
                        // traversers and subtree, then its modifiers, as in the visitor-less
                        // TraverseSubNodes.
                        foreach (var childObjectTypeVisitor in objectTypeVisitors)
                        {
                            childObjectTypeVisitor.Visit(this, tableTree, childNodeKey, theObject);
                        }

                        try
                        {
                            this.PushObject(tableTree, childNodeKey, theObject);
                            foreach (var objectTraverser in objectTraversers)
                            {
                                objectTraverser.TraverseObjects(this, null, tableTree, childNodeKey, theObject);
                            }

                            if (this.TraverseSubNodesInternal(tableTree, childNodeKey, null) == TraversalControlCommand.Abort)
                            {
                                return TraversalControlCommand.Abort;
                            }
                        }
                        finally
                        {
                            this.PopObject(tableTree, childNodeKey, theObject);
                        }
                    }

                    // Also reached when the visitor did not set Visit or declined to enter.
                    // Modifiers get the child's own key.
                    foreach (var objectModifier in objectModifiers)
                    {
                        objectModifier.Modify(this, tableTree, childNodeKey, theObject);
                    }
                }
                else
                {
                    // Children without handlers are still offered to the visitor and descended
                    // into, with no push, no pop and no handlers.
                    if (visitor != null)
                    {
                        var cmd = visitor.Visit(this, tableTree, childNodeKey, theObject);
                        if (cmd == TraversalControlCommand.Abort)
                        {
                            return TraversalControlCommand.Abort;
                        }

                        if (cmd.HasFlag(TraversalControlCommand.Enter))
                        {
                            if (visitor.Enter(this, tableTree, childNodeKey, theObject))
                            {
                                if (this.TraverseSubNodesInternal(tableTree, childNodeKey, visitor) == TraversalControlCommand.Abort)
                                {
                                    return TraversalControlCommand.Abort;
                                }

                                visitor.Leave(this, tableTree, childNodeKey, theObject);
                            }
                        }
                    }
                    else
                    {
                        if (this.TraverseSubNodesInternal(tableTree, childNodeKey, null) == TraversalControlCommand.Abort)
                        {
                            return TraversalControlCommand.Abort;
                        }
                    }
                }
            }
        }

        // Skip here only means the loop finished without an Abort.
        return TraversalControlCommand.Skip;
    }
    #endregion // ITableTreeTraversal implementation

    #region single steps implementation

    /// <summary>
    /// Decides whether a node should be entered. If the value's type has handlers and there is no
    /// visitor, the result is VisitAndEnter. A visitor's command replaces that result, and type
    /// visitors run only when the command keeps the Visit flag. A null value, or a type without
    /// handlers, runs no type visitors and yields Skip, or whatever the visitor returns, including
    /// Abort.
    /// </summary>
    public TraversalControlCommand VisitSingle(ITableTree<TKey> tableTree, TKey nodeKey, object theObject, ITableTreeVisitor<TKey> visitor)
    {
        List<ITableTreeTypeVisitor<TKey>> objectTypeVisitors = null;

        TraversalControlCommand cmd;
        bool handlersFound = false;
        if (theObject != null)
        {
            List<ITableTreeTraverser<TKey>> objectTraversers;
            HashSet<ITableTreeModifier<TKey>> objectModifiers;
            handlersFound = GetObjectHandlers(theObject.GetType(), out objectTraversers, out objectTypeVisitors, out objectModifiers);
        }

        if (handlersFound)
        {
            cmd = TraversalControlCommand.VisitAndEnter;
            if (visitor != null)
            {
                cmd = visitor.Visit(this, tableTree, nodeKey, theObject);
                if (cmd == TraversalControlCommand.Abort)
                {
                    return TraversalControlCommand.Abort;
                }

                // The caller still receives the command, so a command carrying Enter but not Visit
                // descends without type visitors.
                if (!cmd.HasFlag(TraversalControlCommand.Visit))
                {
                    return cmd;
                }
            }

            foreach (var objectTypeVisitor in objectTypeVisitors)
            {
                objectTypeVisitor.Visit(this, tableTree, nodeKey, theObject);
            }
        }
        else
        {
            cmd = TraversalControlCommand.Skip;
            if (visitor != null)
            {
                cmd = visitor.Visit(this, tableTree, nodeKey, theObject);
            }
        }

        return cmd;
    }

    /// <summary>
    /// Returns false without pushing when the visitor refuses. Otherwise it pushes the object, even
    /// a null one, so a true result must later be matched by LeaveSingle to pop it.
    /// </summary>
    public bool EnterSingle(ITableTree<TKey> tableTree, TKey nodeKey, object theObject, ITableTreeVisitor<TKey> visitor)
    {
        if (visitor != null)
        {
            if (!visitor.Enter(this, tableTree, nodeKey, theObject))
            {
                return false;
            }
        }

        this.PushObject(tableTree, nodeKey, theObject);
        return true;
    }

    /// <summary>
    /// Calls GetType on the value, so the value must not be null; Traverse checks this before
    /// calling. Every traverser gets the visitor, which may be null.
    /// </summary>
    public void TraverseSingle(ITableTree<TKey> tableTree, TKey nodeKey, object theObject, ITableTreeVisitor<TKey> visitor)
    {
        List<ITableTreeTraverser<TKey>> objectTraversers;
        List<ITableTreeTypeVisitor<TKey>> objectTypeVisitors;
        HashSet<ITableTreeModifier<TKey>> objectModifiers;
        if (this.GetObjectHandlers(theObject.GetType(), out objectTraversers, out objectTypeVisitors, out objectModifiers))
        {
            if (visitor != null)
            {
                foreach (var objectTraverser in objectTraversers)
                {
                    objectTraverser.TraverseObjects(this, visitor, tableTree, nodeKey, theObject);
                }
            }
            else
            {
                foreach (var objectTraverser in objectTraversers)
                {
                    objectTraverser.TraverseObjects(this, null, tableTree, nodeKey, theObject);
                }
            }
        }
    }

    /// <summary>
    /// Pops before calling Leave, whereas the full-walk overloads call Leave while the node is
    /// still pushed. Modifiers come last, and only for a non-null value whose type has handlers.
    /// </summary>
    public void LeaveSingle(ITableTree<TKey> tableTree, TKey nodeKey, object theObject, ITableTreeVisitor<TKey> visitor)
    {
        this.PopObject(tableTree, nodeKey, theObject);
        if (visitor != null)
        {
            visitor.Leave(this, tableTree, nodeKey, theObject);
        }

        if (theObject != null)
        {
            List<ITableTreeTraverser<TKey>> objectTraversers;
            List<ITableTreeTypeVisitor<TKey>> objectTypeVisitors;
            HashSet<ITableTreeModifier<TKey>> objectModifiers = null;
            if (this.GetObjectHandlers(theObject.GetType(), out objectTraversers, out objectTypeVisitors, out objectModifiers))
            {
                foreach (var objectModifier in objectModifiers)
                {
                    objectModifier.Modify(this, tableTree, nodeKey, theObject);
                }
            }
        }
    }

    #region IPushPopContainer Members

    /// <summary>
    /// Empty hook called on entering each node and matched by PopObject. In the full walks the pop
    /// is in finally; in the single-step path it happens only in LeaveSingle. A subclass can
    /// override both to track the objects on the current path.
    /// </summary>
    public virtual void PushObject(ITableTree<TKey> tree, TKey nodeKey, object theObject)
    {
    }

    public virtual void PopObject(ITableTree<TKey> tree, TKey nodeKey, object theObject)
    {
    }
    #endregion // IPushPopContainer Members

    #endregion // single steps implementation
 }
}
