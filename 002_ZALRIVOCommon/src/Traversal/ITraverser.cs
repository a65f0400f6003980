/*
 * Contract for traversing a container that gives back a sequence of objects.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Traversal {
	public interface ITraverser<TVisitor> {
		IEnumerable<object> TraverseObjects(ITraversal<TVisitor> traversal, TVisitor visitor, object container);
	}
}
