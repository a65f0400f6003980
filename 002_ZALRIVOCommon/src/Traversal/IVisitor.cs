/*
 * Visitor contract for ITraversal: Visit returns a TraversalControlCommand, Enter returns a bool,
 * and Leave returns nothing.
 */
namespace ZALRIVO.Common.Traversal {
	public interface IVisitor {
		TraversalControlCommand Visit(ITraversal traversal, object visitedObject);
		bool Enter(ITraversal traversal, object enteredObject);
		void Leave(ITraversal traversal, object leftObject);
	}
}
