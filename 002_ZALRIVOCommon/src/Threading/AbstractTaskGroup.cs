namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// A simple base implementation for task groups.
    /// </summary>
    public abstract class AbstractTaskGroup : AbstractTask, ITaskGroup
    {
        /// <summary>
        /// Constructs a new task group.
        /// </summary>
        protected AbstractTaskGroup()
        {
        }

        /// <summary>
        /// Constructs a new task group with the given name.
        /// </summary>
        /// <param name="name"></param>
        protected AbstractTaskGroup(string name) : base(name)
        {
        }
    }
}
