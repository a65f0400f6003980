/*
 * Tells whether a task has ended, meaning its state is anything other than Pending or Active.
 */
namespace ZALRIVO.Common.Threading
{
    public class TaskHelper
    {
        public bool HasEnded(ITask task)
        {
            return
                (task.State != TaskState.Pending) &&
                (task.State != TaskState.Active)
            ;
        }
    }
}
