/*
 * Implements the clipboard service by passing every call directly to the WPF Clipboard class,
 * covering any data format, file drop lists and text. It adds no checks or conversions, so
 * exceptions thrown by Clipboard reach the caller unchanged.
 */
using System.Collections.Specialized;
using System.Windows;

namespace Zalbefen.Services
{
    sealed class ClipboardService : IClipboardService, IOverridable
    {
        public void Clear()
        {
            // The system clipboard is shared, so this also removes content that other applications
            // placed there.
            Clipboard.Clear();
        }

        public bool ContainsData(string format)
        {
            return Clipboard.ContainsData(format);
        }

        public object GetData(string format)
        {
            return Clipboard.GetData(format);
        }

        public void SetData(string format, object data)
        {
            Clipboard.SetData(format, data);
        }

        public bool ContainsFileDropList()
        {
            return Clipboard.ContainsFileDropList();
        }

        public StringCollection GetFileDropList()
        {
            return Clipboard.GetFileDropList();
        }

        public void SetFileDropList(StringCollection fileDropList)
        {
            Clipboard.SetFileDropList(fileDropList);
        }

        public bool ContainsText()
        {
            return Clipboard.ContainsText();
        }

        public string GetText()
        {
            return Clipboard.GetText();
        }

        public void SetText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
