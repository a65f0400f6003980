/*
 * Order in which an object is visited, relative to entering and leaving it.
 */
namespace ZALRIVO.Common.Traversal {
	public enum TraversalMode {
		VisitEnterLeave,
		EnterVisitLeave,
		EnterLeaveVisit
	}
}
