/*
 * Walks up the logical or visual tree from an object to the nearest ancestor of a requested type,
 * counting the starting object itself as a possible match.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Zalbefen.Module.View
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class DependencyObjectExtensions
    {
        #region Parent lookup
        public static T GetLogicalParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            return GetParent<T>(obj, LogicalTreeHelper.GetParent);
        }

        public static T GetVisualParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            return GetParent<T>(obj, VisualTreeHelper.GetParent);
        }

        private static T GetParent<T>(DependencyObject obj, Func<DependencyObject, DependencyObject> getParent) where T : DependencyObject
        {
            T match;
            // Stops at the first object that is a T or when the parent lookup yields null, so a
            // null start or a missing ancestor returns null.
            while ((match = (obj as T)) == null && obj != null)
                obj = getParent(obj);

            return match;
        }
        #endregion
    }
}
