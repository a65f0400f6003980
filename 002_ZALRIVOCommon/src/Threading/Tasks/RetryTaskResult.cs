/*
 * Retry result values. Retry, Cancel and Continue share their names with the TaskErrorResponse
 * values, and Done is added.
 */
namespace ZALRIVO.Common.Threading.Tasks {
	public enum RetryTaskResult {
		Done,
		Retry,
		Cancel,
		Continue
	}
}
