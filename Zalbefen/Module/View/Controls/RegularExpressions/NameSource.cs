/*
 * Hands out consecutive integers from zero, one per Next call.
 */
namespace Zalbefen.Module.View.Controls.RegularExpressions {
    internal sealed class NameSource {
        private int nextName;

        public int Next() { return this.nextName++; }
    }
}
