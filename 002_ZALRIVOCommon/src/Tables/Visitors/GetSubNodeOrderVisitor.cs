/*
 * Records, for each entered node, the ordered list of its sub-nodes that a caller-supplied filter
 * accepts. Enter starts a fresh list keyed by the entered node and saves the outer parent and list
 * on stacks, and Leave restores them. Visits are then appended to whichever list belongs to the
 * innermost entered node, and the top level is kept under the given null key.
 */
using System.Collections.Generic;
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables.Visitors
{
public class GetSubNodeOrderVisitor<TKey> : ITableTreeVisitor<TKey>
{
    /// <summary>
    /// Returns whether the node belongs in its parent's order, and sets the command that is passed
    /// back to the traversal either way.
    /// </summary>
    public delegate bool VisitDelegate(TKey nodeKey, object visitedObject, out TraversalControlCommand traversalControlCommand);

    private VisitDelegate visitFunction;
    private TKey currentParentKey;
    private readonly Stack<TKey> parentKeyStack;
    /// <summary>
    /// The list that receives visits at the current depth. The dictionary holds the same list, so
    /// appending here updates the stored order.
    /// </summary>
    private List<TKey> currentSubNodeOrder;
    private readonly Stack<List<TKey>> subNodeOrderStack;
    private readonly Dictionary<TKey, List<TKey>> subNodeOrdersByParentNodeKey;

    public IEnumerable<KeyValuePair<TKey, List<TKey>>> Enumerate()
    {
        foreach (var keyValuePair in this.subNodeOrdersByParentNodeKey)
        {
            yield return keyValuePair;
        }
    }

    /// <summary>
    /// nullKey is the key for top-level nodes. Entering a node whose key equals it, or entering any
    /// key twice, makes Dictionary.Add throw.
    /// </summary>
    public GetSubNodeOrderVisitor(VisitDelegate visitFunction, TKey nullKey)
    {
        this.visitFunction = visitFunction;
        this.currentParentKey = nullKey;
        this.parentKeyStack = new Stack<TKey>();
        this.currentSubNodeOrder = new List<TKey>();
        this.subNodeOrderStack = new Stack<List<TKey>>();
        this.subNodeOrdersByParentNodeKey = new Dictionary<TKey, List<TKey>>()
        {
            {nullKey, currentSubNodeOrder}
        };
    }
    public TraversalControlCommand Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject)
    {
        TraversalControlCommand traversalControlCommand;
        // The delegate's command is returned whether or not the node was recorded.
        if (this.visitFunction(nodeKey, visitedObject, out traversalControlCommand))
        {
            this.currentSubNodeOrder.Add(nodeKey);
        }

        return traversalControlCommand;
    }

    public bool Enter(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject)
    {
        this.parentKeyStack.Push(this.currentParentKey);
        this.subNodeOrderStack.Push(this.currentSubNodeOrder);
        this.currentParentKey = nodeKey;
        this.currentSubNodeOrder = new List<TKey>();
        // An entered node with no accepted sub-nodes still gets an empty list. For example, after
        // visiting A, entering A and visiting B, the null key maps to [A] and A maps to [B].
        this.subNodeOrdersByParentNodeKey.Add (this.currentParentKey, this.currentSubNodeOrder);

        return true;
    }

    public void Leave(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject)
    {
        // Restoring returns appends to the parent's list, so siblings visited after this subtree
        // land in the right order.
        this.currentParentKey = this.parentKeyStack.Pop();
        this.currentSubNodeOrder = this.subNodeOrderStack.Pop();
    }
}
}
