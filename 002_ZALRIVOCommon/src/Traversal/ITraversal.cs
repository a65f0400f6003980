/*
 * Traversal fixed to IVisitor that adds a PushObject and PopObject pair.
 */
using System;

namespace ZALRIVO.Common.Traversal {
	public interface ITraversal
		: ITraversal<IVisitor>, IDisposable {
		void PushObject(object theObject);
		void PopObject(object theObject);
	}
}
