/*
 * Method attribute holding flag names passed as strings; a method can carry at most one.
 */
using System;

namespace Zalbefen
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class CanExecuteAttribute : Attribute
    {
        public CanExecuteAttribute(params string[] flags)
        {
            Flags = flags;
        }

        public string[] Flags { get; private set; }
    }
}
