/*
 * Adds an extension method that wraps any subject in a DisposableSubject, and hides the class from
 * editor completion.
 */
using System.ComponentModel;
using Zalbefen.Collections;

namespace Zalbefen.Extensions
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class SubjectExtensions
    {
        public static DisposableSubject<T> AsDisposable<T>(this ISubject<T> subject)
        {
            return new DisposableSubject<T>(subject);
        }
    }
}
