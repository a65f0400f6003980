/*
 * Visitor contract for a table tree traversal, called with the traversal, the tree, the node key
 * and the current object.
 */
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables.Visitors {
	public interface ITableTreeVisitor<TKey> {
		/// <summary>
		/// The returned command tells the traversal whether to skip the object, visit it, enter it
		/// or abort.
		/// </summary>
		TraversalControlCommand Visit(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object visitedObject);
		bool Enter(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject);
		void Leave(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object leftObject);
	}
}
