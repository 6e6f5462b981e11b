/*
 * Tests MessageDialog against a fake dialog service registered in the locator. The fake records
 * the buttons it was asked to show and answers with a preset button index, or with no answer at
 * all. The test checks that the dialog's result compares equal both to the pressed index and to
 * that button's label. With no answer, the result must equal -1 and a null label.
 */
using Zalbefen.Services;
using Zalbefen.Windows;

namespace Zalbefen.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Stands for the WPF dialog service: the user presses the button Choice.
        /// </summary>
        private sealed class Dialogs : IDialogService
        {
            /// <summary>
            /// Index of the button to report. A negative value means the callback is never invoked,
            /// as when the dialog is closed.
            /// </summary>
            public int Choice { get; set; }
            /// <summary>
            /// Buttons passed on the last call, kept for the assertions.
            /// </summary>
            public string[] Shown { get; private set; }

            public void ShowMessageBox(string title, string message, string[] buttons, Action<int> response, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1)
            {
                Shown = buttons;
                if (Choice >= 0)
                    response(Choice);
            }

            public void CloseDialog() { throw new NotSupportedException(); }
            public string ShowBrowseFolder(string selectedPath = "", string description = "", bool showNewFolderButton = true) { throw new NotSupportedException(); }
            public void ShowMessageBox(string title, string message, string[] buttons, Action<int> response, Action[] responses, MessageBoxIcon icon, int defaultButton) { throw new NotSupportedException(); }
            public void ShowDialogBox(string title, string resourceKey, object viewModel) { throw new NotSupportedException(); }
            public OpenFileResult ShowOpenFile(OpenFileArgs args) { throw new NotSupportedException(); }
            public string ShowSaveFile(SaveFileArgs args) { throw new NotSupportedException(); }
            public void ShowDialogBox(string resourceKey) { throw new NotSupportedException(); }
            public void ShowDialogBox(string resourceKey, object viewModel) { throw new NotSupportedException(); }
            public void ShowDialogBox(string title, string resourceKey) { throw new NotSupportedException(); }
            public void ShowMessageBox(string message, Action okResponse = null, Action cancelResponse = null, MessageBoxIcon icon = MessageBoxIcon.None) { throw new NotSupportedException(); }
            public void ShowMessageBox(string message, string button, MessageBoxIcon icon = MessageBoxIcon.None) { throw new NotSupportedException(); }
            public void ShowMessageBox(string message, string[] buttons, Action<int> response, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1) { throw new NotSupportedException(); }
            public void ShowMessageBox(string message, string[] buttons, Action[] responses, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1) { throw new NotSupportedException(); }
            public void ShowMessageBox(string title, string message, Action okResponse = null, Action cancelResponse = null, MessageBoxIcon icon = MessageBoxIcon.None) { throw new NotSupportedException(); }
            public void ShowMessageBox(string title, string message, string button, MessageBoxIcon icon = MessageBoxIcon.None) { throw new NotSupportedException(); }
            public void ShowMessageBox(string title, string message, string[] buttons, Action[] responses, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1) { throw new NotSupportedException(); }
            public OpenFileResult ShowOpenFile(string title = "", string filter = "") { throw new NotSupportedException(); }
        }

        [Fact]
        public void AMessageDialogAnswersTheButtonPressedOrNoneWhenClosed()
        {
            var dialogs = new Dialogs { Choice = 1 };
            ServiceLocator.RegisterService(typeof(IDialogService), dialogs);

            // WithOkCancel gives two buttons, and pressing index 1 must make the result equal both
            // to 1 and to the second label.
            var result = new MessageDialog { Message = "Save?" }.WithOkCancel().Show();
            Assert.True(result == 1 && result == "v_0028");
            Assert.Equal(new[] { "v_0027", "v_0028" }, dialogs.Shown);

            dialogs.Choice = -1;
            // A dialog without WithOkCancel shows a single button, and with no answer its result
            // equals -1 and a null string.
            result = new MessageDialog { Message = "Closed" }.Show();
            Assert.True(result == -1 && result == (string)null);
            Assert.Equal(new[] { "v_0027" }, dialogs.Shown);
        }
    }
}
