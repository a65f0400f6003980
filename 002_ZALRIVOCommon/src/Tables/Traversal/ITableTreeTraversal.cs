/*
 * Contract for walking a table tree from a node key and handing objects to an ITableTreeVisitor.
 * Every call takes the tree and node key along with the object, so a visitor always knows where in
 * the tree it is. Traverse starts from a root object. The Single methods run the visit, enter,
 * traverse and leave steps for one object at a time. PushObject and PopObject take the same tree,
 * key and object triple.
 */
using ZALRIVO.Common.Tables.Visitors;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables.Traversal {
	public interface ITableTreeTraversal<TKey> {
		uint ColumnIndex { get; }
		void Traverse(ITableTree<TKey> tableTree, TKey nodeKey, object rootObject, ITableTreeVisitor<TKey> visitor);
		void Traverse(ITableTree<TKey> tableTree, TKey nodeKey, object rootObject);
		void TraverseSubNodes(ITableTree<TKey> tableTree, TKey nodeKey);
		void TraverseSubNodes(ITableTree<TKey> tableTree, TKey nodeKey, ITableTreeVisitor<TKey> visitor);
		/// <summary>
		/// The result is a TraversalControlCommand, so the outcome for one object can ask to skip
		/// it, visit it, enter it or abort the walk.
		/// </summary>
		TraversalControlCommand VisitSingle(ITableTree<TKey> tableTree, TKey nodeKey, object theObject, ITableTreeVisitor<TKey> visitor);
		bool EnterSingle(ITableTree<TKey> tableTree, TKey nodeKey, object theObject, ITableTreeVisitor<TKey> visitor);
		void TraverseSingle(ITableTree<TKey> tableTree, TKey nodeKey, object theObject, ITableTreeVisitor<TKey> visitor);
		void LeaveSingle(ITableTree<TKey> tableTree, TKey nodeKey, object theObject, ITableTreeVisitor<TKey> visitor);
		void PushObject(ITableTree<TKey> tableTree, TKey nodeKey, object theObject);
		void PopObject(ITableTree<TKey> tableTree, TKey nodeKey, object theObject);
	}
}
