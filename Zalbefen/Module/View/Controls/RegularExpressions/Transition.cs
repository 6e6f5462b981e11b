/*
 * An immutable labelled edge: the character Lab leads to the integer Target, and label 'a' with
 * target 3 prints as "-a-> 3".
 */
namespace Zalbefen.Module.View.Controls.RegularExpressions {
    internal sealed class Transition {
        public readonly char Lab;
        public readonly int Target;

        public Transition(char lab, int target) {
            Lab = lab;
            Target = target;
        }

        public override string ToString() { return "-" + Lab + "-> " + Target; }
    }
}
