namespace ZALRIVO.Common.Threading {
	/// <summary>
	/// Describes what to do when a task run by a work manager throws an error.
	/// </summary>
	public enum TaskErrorResponse {
		/// <summary>
		/// Stop the execution of the task.
		/// </summary>
		Cancel,
		/// <summary>
		/// Continue executing other tasks of the task group (results of other
		/// tasks may remain slightly uncertain (e.g. missing output)).
		/// </summary>
		Continue,
		/// <summary>
		/// Queue the task again, so that the worker manager runs it once more.
		/// </summary>
		Retry
	}
}
