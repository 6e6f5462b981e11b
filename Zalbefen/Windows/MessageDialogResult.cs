/*
 * Holds a dialog outcome as a button index and label that can be compared with another result, an
 * index or a label. Results and integers compare by index, strings by label. A null result or
 * argument stands for index -1 in both Equals and the integer operators.
 */
using System;

namespace Zalbefen.Windows
{
    public sealed class MessageDialogResult
    {
        public MessageDialogResult(Int32 index, String button)
        {
            Index = index;
            Button = button;
        }

        public Int32 Index { get; private set; }

        public String Button { get; private set; }

        public override int GetHashCode()
        {
            // Results that compare equal share an index, so the hash is the index's alone.
            return Index.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Comparing with null is true only when this result's index is -1, e.g. new
            // MessageDialogResult(-1, "OK").Equals(null).
            if (obj == null)
                return Index == -1;

            var other = obj as MessageDialogResult;
            if (!ReferenceEquals(other, null))
                return Index == other.Index;

            // A string is matched against the label with ordinal, case-sensitive equality.
            var otherString = obj as String;
            if (otherString != null)
                return Button == otherString;

            return (obj is Int32) && (Index == (Int32)obj);
        }

        public static Boolean operator ==(MessageDialogResult dialogResult, Int32 index)
        {
            if (!ReferenceEquals(dialogResult, null))
                return dialogResult.Index == index;

            // A null result matches only index -1, in line with Equals(null).
            return index == -1;
        }

        public static Boolean operator !=(MessageDialogResult dialogResult, Int32 index)
        {
            return !(dialogResult == index);
        }

        public static Boolean operator ==(MessageDialogResult dialogResult, String button)
        {
            if (!ReferenceEquals(dialogResult, null))
                return dialogResult.Button == button;

            // A null result matches only a null label.
            return button == null;
        }

        public static Boolean operator !=(MessageDialogResult dialogResult, String button)
        {
            return !(dialogResult == button);
        }
    }
}
