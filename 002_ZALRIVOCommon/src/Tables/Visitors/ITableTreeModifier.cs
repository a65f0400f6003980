/*
 * Contract for changing an object found at a tree node during a traversal.
 */
using ZALRIVO.Common.Tables.Traversal;

namespace ZALRIVO.Common.Tables.Visitors {
	public interface ITableTreeModifier<TKey> {
		void Modify(ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree, TKey nodeKey, object instance);
	}
}
