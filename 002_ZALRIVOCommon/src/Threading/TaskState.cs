/*
 * Lifecycle state of a task: Pending, Active, Finished, Canceled or Error.
 */
namespace ZALRIVO.Common.Threading {
	public enum TaskState {
		Pending,
		Active,
		Finished,
		Canceled,
		Error
	}
}
