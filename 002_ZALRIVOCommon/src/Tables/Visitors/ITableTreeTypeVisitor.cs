/*
 * Visitor for table tree objects whose Visit returns nothing, so it cannot steer the traversal.
 */
using ZALRIVO.Common.Tables.Traversal;

namespace ZALRIVO.Common.Tables.Visitors {
	public interface ITableTreeTypeVisitor<TKey> {
		void Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject);
	}
}
