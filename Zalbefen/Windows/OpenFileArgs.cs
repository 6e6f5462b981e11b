using Zalbefen.Services;

namespace Zalbefen.Windows
{
    /// <summary>
    /// Provides a means to request an open file dialog to the user.
    /// </summary>
    public sealed class OpenFileArgs : FileArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenFileArgs"/> class.
        /// </summary>
        public OpenFileArgs()
        {
            // Open dialogs require the chosen file to exist unless the caller turns this off.
            CheckFileExists = true;
        }

        /// <summary>
        /// Gets or sets whether multiple files can be selected.
        /// </summary>
        public bool Multiselect { get; set; }

        /// <summary>
        /// Opens the open file dialog.
        /// </summary>
        /// <returns></returns>
        public OpenFileResult Show()
        {
            // The dialog service is resolved at call time, so one must be registered before Show
            // is called.
            return ServiceLocator.GetService<IDialogService>().ShowOpenFile(this);
        }
    }
}
