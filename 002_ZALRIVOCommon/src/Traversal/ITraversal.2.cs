/*
 * Generic traversal contract. Its visitor type is contravariant, so a traversal built for a base
 * visitor type can be used where one for a derived visitor type is expected.
 */
using System;

namespace ZALRIVO.Common.Traversal {
	public interface ITraversal<in TVisitor>
		: IDisposable {
		void Traverse(object rootObject, TVisitor visitor);
		void Traverse(object rootObject);
		TraversalControlCommand VisitSingle(object theObject, TVisitor visitor);
		bool EnterSingle(object theObject, TVisitor visitor);
		void TraverseSingle(object theObject, TVisitor visitor);
		void LeaveSingle(object theObject, TVisitor visitor);
	}
}
