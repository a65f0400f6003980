/*
 * Collects the keys from a candidate set that the walk reaches, keeping only the topmost ones. A
 * node listed for removal is recorded when visited, and then it is not entered. That way, listed
 * descendants of an already listed node are never reached, and the result holds each removal root
 * in visit order.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables.Visitors
{
public class GetNodeKeysToRemoveVisitor : ITableTreeVisitor<Guid>
{
    /// <summary>
    /// Candidate keys, looked up on every Visit and Enter.
    /// </summary>
    private readonly HashSet<Guid> unfilteredNodeKeysToRemove;
    /// <summary>
    /// Matches in the order they were visited.
    /// </summary>
    private readonly List<Guid> filteredNodeKeysToRemove = new List<Guid>();

    public GetNodeKeysToRemoveVisitor(IEnumerable<Guid> unfilteredNodeKeysToRemove)
    {
        this.unfilteredNodeKeysToRemove = new HashSet<Guid>(unfilteredNodeKeysToRemove);
    }

    /// <summary>
    /// Keeps the caller's set itself rather than a copy, so changes the caller makes to it later
    /// affect the filtering.
    /// </summary>
    public GetNodeKeysToRemoveVisitor(HashSet<Guid> unfilteredNodeKeysToRemove)
    {
        this.unfilteredNodeKeysToRemove = unfilteredNodeKeysToRemove;
    }

    /// <summary>
    /// Lazily yields the collected keys. Call it after the walk, because it reads the list as it
    /// stands while being enumerated.
    /// </summary>
    public IEnumerable<Guid> EnumerateFilteredNodeKeys()
    {
        foreach (var key in this.filteredNodeKeysToRemove)
        {
            yield return key;
        }
    }

    public TraversalControlCommand Visit(ITableTreeTraversal<Guid> traversal, ITableTree<Guid> tableTree, Guid nodeKey, object visitedObject)
    {
        if (this.unfilteredNodeKeysToRemove.Contains(nodeKey))
        {
            this.filteredNodeKeysToRemove.Add(nodeKey);
        }

        return TraversalControlCommand.VisitAndEnter;
    }

    public bool Enter(ITableTreeTraversal<Guid> traversal, ITableTree<Guid> tableTree, Guid nodeKey, object enteredObject)
    {
        // Refusing entry stops the walk below a node that is already being removed.
        if (this.unfilteredNodeKeysToRemove.Contains(nodeKey))
        {
            return false;
        }

        return true;
    }

    public void Leave(ITableTreeTraversal<Guid> traversal, ITableTree<Guid> tableTree, Guid nodeKey, object leftObject)
    {
    }
}
}
