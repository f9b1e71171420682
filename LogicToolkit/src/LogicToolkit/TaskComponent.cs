/*
 * The ITaskExecutor call forwards to a virtual OnExecute that returns Running unless overridden,
 * so a task that doesn't override it never finishes.
 */
using Internal;

namespace LogicToolkit
{
    [GroupName("Tasks")]
    public abstract class TaskComponent : ActivatableComponent, ITaskExecutor
    {
        protected virtual TaskStatus OnExecute()
        {
            return TaskStatus.Running;
        }

        TaskStatus ITaskExecutor.OnExecute()
        {
            return OnExecute();
        }
    }
}
