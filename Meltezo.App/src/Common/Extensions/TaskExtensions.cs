using System.Threading.Tasks;

namespace Meltezo.Common.Extensions
{
    /// <summary>
    /// Blocks the caller until the task ends; a failure is thrown as its own exception.
    /// </summary>
    public static class TaskExtensions
    {
        public static void RunAsSync(this Task task)
        {
            task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public static T RunAsSync<T>(this Task<T> task)
        {
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
