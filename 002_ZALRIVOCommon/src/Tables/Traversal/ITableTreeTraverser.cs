/*
 * Contract for traversing the objects of a container at a tree node, using a given traversal and
 * visitor.
 */
using ZALRIVO.Common.Tables.Visitors;

namespace ZALRIVO.Common.Tables.Traversal {
	public interface ITableTreeTraverser<TKey> {
		void TraverseObjects(ITableTreeTraversal<TKey> traversal, ITableTreeVisitor<TKey> visitor, ITableTree<TKey> tableTree, TKey nodeKey, object container);
	}
}
