namespace Zalbefen.Module.View.Controls.RegularExpressions {
    internal sealed partial class Set<T> {
        /// <summary>
        /// The value stored for every key of the set's dictionary; it carries nothing.
        /// </summary>
        private struct Empty {
        }
    }
}
