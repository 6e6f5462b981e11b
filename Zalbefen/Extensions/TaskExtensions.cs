using System;
using System.Threading.Tasks;
using Zalbefen.Services;

namespace Zalbefen.Extensions
{
    /// <summary>
    /// Provides task extension methods.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static class TaskExtensions
    {
        /// <summary>
        /// Gets the exception contained in the <see cref="AggregateException"/> if it only contains one inner exception.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns>The inner exception if there is a single exception, otherwise the <paramref name="ex"/> parameter.</returns>
        public static Exception GetTaskException(this AggregateException ex)
        {
            // Zero or several inner exceptions leave the aggregate itself, so no error is hidden.
            if (ex.InnerExceptions.Count != 1)
                return ex;

            return ex.InnerException;
        }

        public static Task LogOnException(this Task task)
        {
            // The continuation runs only on failure, which also observes the exception so it is
            // not reported as unobserved. The original task is returned, not the continuation.
            task.ContinueWith(t => ServiceLocator.GetService<IExceptionService>().Log(t.Exception.GetTaskException()), TaskContinuationOptions.OnlyOnFaulted);

            return task;
        }

        public static Task<T> LogOnException<T>(this Task<T> task)
        {
            task.ContinueWith(t => ServiceLocator.GetService<IExceptionService>().Log(t.Exception.GetTaskException()), TaskContinuationOptions.OnlyOnFaulted);

            return task;
        }
    }
}
