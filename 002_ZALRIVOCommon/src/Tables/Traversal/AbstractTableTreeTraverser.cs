/*
 * Hands each direct sub-node of one node back to the traversal, in the tree's key order, so the
 * traversal can drive its visitor on it; the container argument is not read.
 */
using ZALRIVO.Common.Tables.Visitors;

namespace ZALRIVO.Common.Tables.Traversal
{
public class AbstractTableTreeTraverser<TKey> : ITableTreeTraverser<TKey>
{
    public void TraverseObjects(ITableTreeTraversal<TKey> traversal, ITableTreeVisitor<TKey> visitor, ITableTree<TKey> tableTree, TKey nodeKey, object container)
    {
        foreach (var subNodeKey in tableTree.EnumerateKeys(nodeKey))
        {
            object subNodeContentObject;
            // A sub-node with no value in the traversal's column is skipped, along with its whole
            // subtree.
            if (tableTree.TryGetValue(subNodeKey, traversal.ColumnIndex, out subNodeContentObject))
            {
                traversal.Traverse(tableTree, subNodeKey, subNodeContentObject, visitor);
            }
        }
    }
}
}
