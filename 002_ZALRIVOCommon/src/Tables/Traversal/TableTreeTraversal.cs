/*
 * Static entry points that create a traversal for one column, run it from a node and dispose it
 * afterwards.
 */
using ZALRIVO.Common.Tables.Visitors;

namespace ZALRIVO.Common.Tables.Traversal
{
public static class TableTreeTraversal
{
    public static void Traverse<TKey>(ITableTree<TKey> tableTree, TKey nodeKey, ITableTreeVisitor<TKey> visitor, uint columnIndex = 0)
    {
        // The using block disposes the traversal even when a visitor call throws.
        using (var traversal = new TableTreeTraversal<TKey>(columnIndex))
        {
            traversal.Traverse(tableTree, nodeKey, visitor);
        }
    }

    /// <summary>
    /// An extension method that walks only the sub-nodes of the given node.
    /// </summary>
    public static void TraverseSubNodes<TKey>(this ITableTree<TKey> tableTree, TKey nodeKey, ITableTreeVisitor<TKey> visitor, uint columnIndex = 0)
    {
        using (var traversal = new TableTreeTraversal<TKey>(columnIndex))
        {
            traversal.TraverseSubNodes(tableTree, nodeKey, visitor);
        }
    }
}
}
