/*
 * Commands a visitor returns to steer a traversal.
 */
namespace ZALRIVO.Common.Traversal {
	public enum TraversalControlCommand {
		Skip = 0,
		Visit = 1,
		Enter = 2,
		/// <summary>
		/// Visit | Enter is 1 | 2 = 3.
		/// </summary>
		VisitAndEnter = Visit | Enter,
		/// <summary>
		/// Abort is bit 15 (32768), clear of the low bits used by the other values.
		/// </summary>
		Abort = 1 << 15
	}
}
