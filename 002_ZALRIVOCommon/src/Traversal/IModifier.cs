/*
 * Contract for changing an object met during an ITraversal.
 */
namespace ZALRIVO.Common.Traversal {
	public interface IModifier {
		void Modify(ITraversal traversal, object instance);
	}
}
