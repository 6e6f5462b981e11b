/*
 * Save-file dialog options with overwrite prompting on by default; Show passes this object to the
 * registered dialog service and returns the string it yields.
 */
using Zalbefen.Services;

namespace Zalbefen.Windows
{
    public sealed class SaveFileArgs : FileArgs
    {
        public SaveFileArgs()
        {
            OverwritePrompt = true;
        }

        public bool CreatePrompt
        {
            get;
            set;
        }

        public bool OverwritePrompt
        {
            get;
            set;
        }

        public string Show()
        {
            return ServiceLocator.GetService<IDialogService>().ShowSaveFile(this);
        }
    }
}
