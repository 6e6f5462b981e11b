/*
 * Low-level dialog contract for closing the dialog and for showing folder, open, save, message and
 * resource-based dialog boxes.
 */
using System;
using System.Windows;

namespace Zalbefen.Windows
{
    public interface IDialog
    {
        void CloseDialog();

        string ShowBrowseFolder(string selectedPath = "", string description = "", bool showNewFolderButton = true);

        /// <summary>
        /// Carries both the Action&lt;int&gt; response and the per-button Action array, matching
        /// the two callback styles of the IDialogService message box overloads.
        /// </summary>
        void ShowMessageBox(string title, string message, string[] buttons, Action<int> response, Action[] responses, MessageBoxIcon icon, int defaultButton);

        void ShowDialogBox(string title, string resourceKey, object viewModel);

        OpenFileResult ShowOpenFile(OpenFileArgs args);

        string ShowSaveFile(SaveFileArgs args);
    }
}
