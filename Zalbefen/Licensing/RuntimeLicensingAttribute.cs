/*
 * Assembly-level attribute that holds a license string in an internal, read-only property, hidden
 * from editors and the debugger and marked obsolete.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;


namespace Zalbefen.Licensing
{
    [AttributeUsage(AttributeTargets.Assembly)]
    [DebuggerDisplay(@"")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete]
    public sealed class RuntimeLicensingAttribute : System.Attribute
    {
        public RuntimeLicensingAttribute(String license)
        {
            License = license;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal String License
        {
            get;
            private set;
        }
    }
}
