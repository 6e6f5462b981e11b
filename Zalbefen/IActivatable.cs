using System;
using System.ComponentModel;

namespace Zalbefen
{
    /// <summary>
    /// Provides methods and events to allow activating and deactivating.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public interface IActivatable : IDisposable
    {
        /// <summary>
        /// Raised when the <see cref="IsActive"/> property has changed.
        /// </summary>
        event EventHandler IsActiveChanged;

        /// <summary>
        /// Gets or sets whether this <see cref="IActivatable"/> is active.
        /// </summary>
        bool IsActive { get; set; }
    }
}
