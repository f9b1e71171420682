/*
 * Lets an await stop early when a token is cancelled: the task races a completion source that the
 * token's registration cancels, and the task itself keeps running after the wait gives up.
 */
using System.Threading;
using System.Threading.Tasks;

namespace App.Blackboard.Data
{
    static class AsyncExtensions
    {
        public static async Task<T> WithCancellation<T> (this Task<T> task , CancellationToken cancellationToken)
        {
            var taskSoure = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => { taskSoure.TrySetCanceled(); }))
            {
                var completedTask = await Task.WhenAny(task, taskSoure.Task);
                if (completedTask == taskSoure.Task)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                return await task;
            }
        }

    }
}
