using System;
using System.ComponentModel;

namespace Zalbefen
{
    /// <summary>
    /// An <see cref="IActivatable"/> suppors being activated and deactivated.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IActivatable : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        bool IsActive { get; set; }
    }
}
