/*
 * Computes a sorted order of sub-node keys for each visited node that has sub-nodes, using a
 * caller-supplied comparison. The new orders are only recorded and the tree is not changed.
 * Enumerate them after the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Traversal;
using SysCollectionsGeneric = System.Collections.Generic;

namespace ZALRIVO.Common.Tables.Visitors
{
public class SortTableTreeVisitor<TKey> : ITableTreeVisitor<TKey>
{
    private readonly Comparison<TKey> comparison;
    /// <summary>
    /// Yields the recorded orders lazily from the live dictionary.
    /// </summary>
    public IEnumerable<SysCollectionsGeneric.KeyValuePair<TKey, TKey[]>> EnumerateNewOrders()
    {
        foreach (var keyValuePair in this.newSubNodeOrdersByParentNodeKey)
        {
            yield return keyValuePair;
        }
    }
    /// <summary>
    /// Holds one array per visited parent node that has sub-nodes.
    /// </summary>
    private readonly SysCollectionsGeneric.Dictionary<TKey, TKey[]> newSubNodeOrdersByParentNodeKey = new SysCollectionsGeneric.Dictionary<TKey, TKey[]>();

    public SortTableTreeVisitor(Comparison<TKey> comparison)
    {
        this.comparison = comparison;
    }

    public TraversalControlCommand Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject)
    {
        // The mutability check runs on every visit. The cast result is used only for this check.
        var mutableTableTree = tableTree as IMutableTableTree<TKey>;
        if (mutableTableTree != null)
        {
            // Copied into a list so it can be sorted without touching the tree's own order.
            var subNodeKeys = tableTree.EnumerateKeys(nodeKey).ToList();

            // Leaves have nothing to reorder and get no entry.
            if (subNodeKeys.Count > 0)
            {
                // List.Sort is not stable, so keys that compare equal may end up in any relative
                // order. For example, keys [c, a, b] under ordinal comparison become [a, b, c].
                subNodeKeys.Sort(this.comparison);

                // Add throws if the same node is visited twice in one walk.
                this.newSubNodeOrdersByParentNodeKey.Add(nodeKey, subNodeKeys.ToArray());
            }
        }
        else
        {
            // The exception stops the walk at the first node visited.
            throw new NotSupportedException("Non-mutable table tree can't be sorted");
        }

        return TraversalControlCommand.VisitAndEnter;
    }

    public bool Enter(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject)
    {
        // Every node is entered, so all levels of the tree are sorted.
        return true;
    }

    public void Leave(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject)
    {
    }
}
}
