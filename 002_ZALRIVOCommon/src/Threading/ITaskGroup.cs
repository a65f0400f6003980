namespace ZALRIVO.Common.Threading {
	/// <summary>
	/// A task made of sub-tasks.
	/// </summary>
	public interface ITaskGroup : ITask {
	}
}
