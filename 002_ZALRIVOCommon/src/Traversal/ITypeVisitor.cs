/*
 * Visitor whose Visit returns nothing, so it cannot steer the traversal.
 */
namespace ZALRIVO.Common.Traversal {
	public interface ITypeVisitor {
		void Visit(ITraversal traversal, object visitedObject);
	}
}
