using System;

namespace Zalbefen.Extensions
{
    /// <summary>
    /// Provides IActivatable extension methods.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static class ActivatableExtensions
    {
        /// <summary>
        /// Sets a new value of the <see cref="IActivatable.IsActive"/> property.
        /// </summary>
        /// <param name="activatable"></param>
        /// <param name="isActive"></param>
        /// <param name="value"></param>
        /// <param name="activated"></param>
        /// <param name="deactivated"></param>
        /// <param name="propertyChanged"></param>
        public static void SetIsActive(this IActivatable activatable, ref bool isActive, bool value, Action activated, Action deactivated, Action<string> propertyChanged)
        {
            // Setting the same value does nothing: no callbacks and no notification.
            if (isActive != value)
            {
                // The field is updated before the callbacks run, so activated and deactivated
                // already see the new state.
                isActive = value;
                try
                {
                    if (isActive)
                    {
                        if (activated != null)
                            activated();
                    }
                    else if (deactivated != null)
                        deactivated();
                }
                finally
                {
                    // The change notification is raised even if a callback throws, so bindings
                    // stay in step with the field.
                    if (propertyChanged != null)
                        propertyChanged("IsActive");
                }
            }
        }
    }
}
