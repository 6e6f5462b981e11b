using System;
using Zalbefen.Windows;

namespace Zalbefen.Services
{
    /// <summary>
    /// Dialog service whose overloads all end in the full IDialog methods.
    /// </summary>
    public interface IDialogService : IDialog
    {
        /// <summary>
        /// Shows the view found under resourceKey without a title or view model.
        /// </summary>
        void ShowDialogBox(string resourceKey);

        void ShowDialogBox(string resourceKey, object viewModel);

        void ShowDialogBox(string title, string resourceKey);

        /// <summary>
        /// Shows a message dialog box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="okResponse">The optional OK response.</param>
        /// <param name="cancelResponse">The optional cancel response.</param>
        /// <param name="icon">The icon.</param>
        [Obsolete("Use the Zalbefen.Windows.MessageDialog class instead."), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void ShowMessageBox(string message, Action okResponse = null, Action cancelResponse = null, MessageBoxIcon icon = MessageBoxIcon.None);

        /// <summary>
        /// Shows a message dialog box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="button">The default button.</param>
        /// <param name="icon">The icon.</param>
        [Obsolete("Use the Zalbefen.Windows.MessageDialog class instead."), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void ShowMessageBox(string message, string button, MessageBoxIcon icon = MessageBoxIcon.None);

        /// <summary>
        /// Shows a message dialog box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons to display.</param>
        /// <param name="response">An action that gets invoked when the end-user presses a button.</param>
        /// <param name="icon">The message box icon.</param>
        /// <param name="defaultButton">The default button.</param>
        void ShowMessageBox(string message, string[] buttons, Action<int> response, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1);

        /// <summary>
        /// Shows a message dialog box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons to display.</param>
        /// <param name="responses">The actions to invoke when the end-user presses a button. The number and order of the actions must match the count and order of the buttons.</param>
        /// <param name="icon">The message box icon.</param>
        /// <param name="defaultButton">The default button.</param>
        void ShowMessageBox(string message, string[] buttons, Action[] responses, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1);

        /// <summary>
        /// Shows a message dialog box.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="okResponse">The optional OK response.</param>
        /// <param name="cancelResponse">The optional cancel response.</param>
        /// <param name="icon">The icon.</param>
        [Obsolete("Use the Zalbefen.Windows.MessageDialog class instead."), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void ShowMessageBox(string title, string message, Action okResponse = null, Action cancelResponse = null, MessageBoxIcon icon = MessageBoxIcon.None);

        /// <summary>
        /// Shows a message dialog box.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="button">The default button.</param>
        /// <param name="icon">The icon.</param>
        [Obsolete("Use the Zalbefen.Windows.MessageDialog class instead."), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void ShowMessageBox(string title, string message, string button, MessageBoxIcon icon = MessageBoxIcon.None);

        /// <summary>
        /// Shows a message dialog box.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons to display.</param>
        /// <param name="responses">The actions to invoke when the end-user presses a button. The number and order of the actions must match the count and order of the buttons.</param>
        /// <param name="icon">The message box icon.</param>
        /// <param name="defaultButton">The default button.</param>
        void ShowMessageBox(string title, string message, string[] buttons, Action[] responses, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1);

        /// <summary>
        /// Shows a message dialog box.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons to display.</param>
        /// <param name="response">An action that gets invoked when the end-user presses a button.</param>
        /// <param name="icon">The message box icon.</param>
        /// <param name="defaultButton">The default button.</param>
        void ShowMessageBox(string title, string message, string[] buttons, Action<int> response, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1);

        /// <summary>
        /// Empty title and filter leave the dialog's own defaults in place.
        /// </summary>
        OpenFileResult ShowOpenFile(string title = "", string filter = "");
    }
}
