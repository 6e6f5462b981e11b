/*
 * Clipboard access behind an overridable interface, covering data in named formats, file drop
 * lists and text, each with contains, get and set methods.
 */
using System.Collections.Specialized;

namespace Zalbefen.Services
{
    public interface IClipboardService : IOverridable
    {
        void Clear();

        bool ContainsData(string format);

        object GetData(string format);

        void SetData(string format, object data);

        bool ContainsFileDropList();

        StringCollection GetFileDropList();

        void SetFileDropList(StringCollection fileDropList);

        bool ContainsText();

        string GetText();

        void SetText(string text);
    }
}
