/*
 * Wraps the file names picked in an open-file dialog and converts implicitly to the first name or
 * the full array.
 */
using Zalbefen.Services;

namespace Zalbefen.Windows
{
    public sealed class OpenFileResult
    {
        private OpenFileResult(string[] fileNames)
        {
            FileNames = fileNames;
        }

        public string FileName
        {
            get
            {
                return FileNames.Length > 0 ? FileNames[0] : null;
            }
        }

        public string[] FileNames
        {
            get;
            private set;
        }

        public static implicit operator string(OpenFileResult result)
        {
            return result == null ? null : result.FileName;
        }

        public static implicit operator string[](OpenFileResult result)
        {
            return result == null ? null : result.FileNames;
        }

        internal static OpenFileResult Create(string[] fileNames)
        {
            // A null array gives a null result, which both conversions turn back into null; an
            // empty array gives a result whose FileName is null.
            return fileNames == null ? null : new OpenFileResult(fileNames);
        }
    }
}
